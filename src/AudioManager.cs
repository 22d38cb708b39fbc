/*
 * Plays sound effects and looping sounds through three AudioSources set as serialized fields,
 * keeping one instance reachable through Instance. Each public Play or Stop method picks its
 * source and clip and goes through PlayEffect, PlayLoop or StopLoop, which check for unassigned
 * references before touching the source.
 */
using UnityEngine;

/// <summary>
/// Plays the game's sounds: one-shot effects, and the running and enemy walking loops.
/// Only the first instance survives; later copies destroy their whole GameObject.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    [Header("Audio Sources")]
    [SerializeField] private AudioSource effectsSource;
    [SerializeField] private AudioSource runningSource;
    [SerializeField] private AudioSource enemyWalkingSource;

    [Header("Sound Effects")]
    [SerializeField] private AudioClip maskCollectClip;
    [SerializeField] private AudioClip fallingBrickClip;
    [SerializeField] private AudioClip cageOpenClip;
    [SerializeField] private AudioClip monsterRoarClip;

    [Header("Loops")]
    [SerializeField] private AudioClip runningClip;
    [SerializeField] private AudioClip enemyWalkingClip;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    public void PlayMaskCollectSound()
    {
        PlayEffect(maskCollectClip);
    }

    public void PlayFallingBrickSound()
    {
        PlayEffect(fallingBrickClip);
    }

    public void PlayCageOpen()
    {
        PlayEffect(cageOpenClip);
    }

    public void PlayMonsterRoar()
    {
        PlayEffect(monsterRoarClip);
    }

    public void PlayRunningSound()
    {
        PlayLoop(runningSource, runningClip);
    }

    public void StopRunningSound()
    {
        StopLoop(runningSource);
    }

    public void PlayEnemyWalkingSound()
    {
        PlayLoop(enemyWalkingSource, enemyWalkingClip);
    }

    public void StopEnemyWalkingSound()
    {
        StopLoop(enemyWalkingSource);
    }

    public void StopAllSounds()
    {
        StopLoop(effectsSource);
        StopLoop(runningSource);
        StopLoop(enemyWalkingSource);
        Debug.Log("All sounds stopped");
    }

    void PlayEffect(AudioClip clip)
    {
        // A missing source or clip only logs a warning and returns, so an unassigned sound is
        // skipped rather than throwing.
        if (effectsSource == null || clip == null)
        {
            Debug.LogWarning("AudioManager: effects source or clip not assigned");
            return;
        }

        // PlayOneShot lets several effects overlap on the one source without replacing its clip.
        effectsSource.PlayOneShot(clip);
        Debug.Log($"Sound: {clip.name}");
    }

    void PlayLoop(AudioSource source, AudioClip clip)
    {
        if (source == null || clip == null)
        {
            Debug.LogWarning("AudioManager: loop source or clip not assigned");
            return;
        }

        // Already looping sources keep playing instead of restarting.
        if (source.isPlaying) return;

        // Clip and loop are set only when the source is idle, so a source already playing keeps
        // its current clip even if another one is asked for.
        source.clip = clip;
        source.loop = true;
        source.Play();
    }

    void StopLoop(AudioSource source)
    {
        // A null source is skipped silently here, unlike the play paths, which warn.
        if (source != null)
        {
            source.Stop();
        }
    }
}
