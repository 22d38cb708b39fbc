using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public class MenuController : MonoBehaviour
{
    public AudioSource bgMusic;      // Drag your Music object here
    private VideoPlayer video;

    void Start()
    {
        video = GetComponent<VideoPlayer>();
        
        // This code runs ONLY when the video stops
        if (video != null)
        {
            // Fires when the clip reaches its end, including each loop when looping is on.
            video.loopPointReached += StartMusic;
        }
    }

    void StartMusic(VideoPlayer vp)
    {
        // Check if music is already playing to avoid double-starting
        if (bgMusic != null && !bgMusic.isPlaying)
        {
            bgMusic.Play();
        }
    }

    public void StartGame()
    {
        // Loads by build index 1, so the maze scene must sit at that position in the build list.
        SceneManager.LoadScene(1);
    }

    public void QuitGame()
    {
        Debug.Log("Quit requested"); 
        Application.Quit();
    }
}
