/*
 * Holds the single active mask and broadcasts every change through a static event. It also tracks
 * how many fragments each mask needs and has received: fragments report through RegisterFragment
 * and CollectFragment, and a mask unlocks once its collected count reaches its required count.
 * NextMask and PreviousMask cycle only through unlocked masks, in enum declaration order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MaskManager : MonoBehaviour
{
    public static MaskManager Instance { get; private set; }

    [Header("Current Mask")]
    [SerializeField] private MaskType currentMask;
    public MaskType CurrentMask => currentMask;

    public static event Action<MaskType> OnMaskChanged;

    private Dictionary<MaskType, int> collectedCount = new();
    private Dictionary<MaskType, int> requiredCount = new();
    private HashSet<MaskType> unlockedMasks = new();

    void Awake()
    {
        // A second manager destroys its own GameObject, so the first one to wake keeps Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // Truth mask is always unlocked
        unlockedMasks.Add(MaskType.Truth);
    }

    void Start()
    {
        // Broadcasts the serialized starting mask so listeners can sync, even if that mask is not
        // unlocked.
        ApplyMask(currentMask);
    }

    // -------------------------------
    // INPUT (Exposed for Unity UI Buttons)
    // -------------------------------
    public void NextMask()
    {
        MaskType next = GetNextUnlockedMask(currentMask);
        ApplyMask(next);
    }

    public void PreviousMask()
    {
        MaskType previous = GetPreviousUnlockedMask(currentMask);
        ApplyMask(previous);
    }

    // -------------------------------
    // MASK STATE
    // -------------------------------
    void ApplyMask(MaskType newMask)
    {
        currentMask = newMask;
        Debug.Log($"Mask Changed → {currentMask}");
        // The event is static, so listeners subscribe without a reference. It fires even when the
        // mask did not change, as when no other mask is unlocked.
        OnMaskChanged?.Invoke(currentMask);
    }

    // -------------------------------
    // FRAGMENT SYSTEM
    // -------------------------------
    public void RegisterFragment(MaskType mask)
    {
        if (!requiredCount.ContainsKey(mask))
            requiredCount[mask] = 0;

        requiredCount[mask]++;
    }

    public void CollectFragment(MaskType mask)
    {
        if (!collectedCount.ContainsKey(mask))
            collectedCount[mask] = 0;

        collectedCount[mask]++;

        // requiredCount has an entry only once a fragment of that mask registered; collecting for
        // a mask with none registered throws KeyNotFoundException here.
        Debug.Log($"Collected {collectedCount[mask]} / {requiredCount[mask]} fragments for {mask}");

        if (collectedCount[mask] >= requiredCount[mask])
        {
            UnlockMask(mask);
        }
    }

    // -------------------------------
    // UNLOCK LOGIC
    // -------------------------------
    public void UnlockMask(MaskType mask)
    {
        // Repeat unlocks return here, so the Ghost sounds and the win message happen at most once
        // per mask.
        if (unlockedMasks.Contains(mask)) return;

        unlockedMasks.Add(mask);
        Debug.Log($"UNLOCKED MASK → {mask}");

        // Special case: when Ghost mask is unlocked (3rd mask), cage opens
        if (mask == MaskType.Ghost)
        {
            // Play cage open sound
            AudioManager.Instance?.PlayCageOpen();
            
            // Monster will roar after 2 seconds
            Invoke(nameof(PlayMonsterRoarDelayed), 2f);
        }

        // Optional: check for win
        if (unlockedMasks.Count == Enum.GetValues(typeof(MaskType)).Length)
        {
            // The enum's value count is the number of masks, so this fires once every mask is
            // unlocked.
            Debug.Log("ALL MASKS UNLOCKED — YOU WIN");
        }
    }

    void PlayMonsterRoarDelayed()
    {
        AudioManager.Instance?.PlayMonsterRoar();
    }

    // -------------------------------
    // NAVIGATION
    // -------------------------------
    MaskType GetNextUnlockedMask(MaskType current)
    {
        var values = (MaskType[])Enum.GetValues(typeof(MaskType));
        int index = Array.IndexOf(values, current);

        for (int i = 1; i < values.Length; i++)
        {
            // The modulo wraps forward: with three masks and current at index 2, i = 1 checks
            // index 0. If no other mask is unlocked, the loop ends and current is returned.
            MaskType next = values[(index + i) % values.Length];
            if (unlockedMasks.Contains(next))
                return next;
        }

        return current;
    }

    MaskType GetPreviousUnlockedMask(MaskType current)
    {
        var values = (MaskType[])Enum.GetValues(typeof(MaskType));
        int index = Array.IndexOf(values, current);

        for (int i = 1; i < values.Length; i++)
        {
            int prevIndex = index - i;
            // Adding the length wraps backward: from index 0, i = 1 gives -1, which becomes the
            // last index.
            if (prevIndex < 0) prevIndex += values.Length;

            MaskType prev = values[prevIndex];
            if (unlockedMasks.Contains(prev))
                return prev;
        }

        return current;
    }
}
