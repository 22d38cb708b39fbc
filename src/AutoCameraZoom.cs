using UnityEngine;
using System.Collections;
using UnityEngine.Video;
using UnityEngine.UI;

public class AutoCameraZoom : MonoBehaviour
{
    [Header("Intro Video Settings")]
    [Tooltip("Drag your VideoPlayer component here (can be on any GameObject).")]
    public VideoPlayer introVideo;
    
    [Tooltip("Optional: RawImage UI element to display video (more reliable than Camera mode).")]
    public RawImage videoDisplay;
    
    [Tooltip("Wait for video to finish before starting zoom.")]
    public bool waitForVideo = true;

    [Header("Target Settings")]
    [Tooltip("The final Z position for the cinematic zoom.")]
    public float targetZ = -3.28f;

    [Header("Movement Settings")]
    [Tooltip("Lead requirement: Higher values (e.g., 2.0) make the zoom slower/cinematic.")]
    public float smoothTime = 2.0f;
    [Tooltip("Lead requirement: Lower values make the move feel heavy/slow.")]
    public float maxSpeed = 5.0f;

    [Header("UI Sync")]
    [Tooltip("Drag your 'Menu' panel (the parent of Play/Exit) here.")]
    public GameObject mainMenuUI;
    [Range(0.1f, 0.9f)]
    [Tooltip("At what % of the zoom the menu should pop up (0.5 is halfway).")]
    public float popUpThreshold = 0.5f;

    private Vector3 targetPosition;
    private Vector3 currentVelocity = Vector3.zero;
    private float startZ;
    private bool uiTriggered = false;
    private bool isFinished = false;
    /// <summary>
    /// Stays false until the video ends or errors, or from the start when there is no video to wait
    /// for.
    /// </summary>
    private bool canStartZoom = false;
    /// <summary>The RawImage path's render texture, released on destroy.</summary>
    private RenderTexture videoTexture;

    void Start()
    {
        startZ = transform.position.z;
        targetPosition = new Vector3(transform.position.x, transform.position.y, targetZ);

        // 1. Force Menu to be tiny and hidden so we can 'POP' it later
        if (mainMenuUI != null)
        {
            // Scale zero plus inactive keeps the menu invisible until AnimateMenuPop grows it from
            // nothing.
            mainMenuUI.transform.localScale = Vector3.zero;
            mainMenuUI.SetActive(false);
        }

        // 2. Lock the cursor for that logo animation focus
        Cursor.visible = false;
        // The cursor stays locked until the menu pop finishes; if the menu is never assigned it is
        // never unlocked here.
        Cursor.lockState = CursorLockMode.Locked;

        // 3. Setup Video Playback
        if (waitForVideo && introVideo != null)
        {
            // Check if RawImage display is assigned (preferred for videos)
            if (videoDisplay != null)
            {
                // Create a 1920x1080 RenderTexture for the video
                videoTexture = new RenderTexture(1920, 1080, 0);
                
                // The RawImage path draws into a new render texture shown by the UI, independent
                // of the camera.
                introVideo.renderMode = VideoRenderMode.RenderTexture;
                introVideo.targetTexture = videoTexture;
                videoDisplay.texture = videoTexture;
                videoDisplay.gameObject.SetActive(true);
                
                Debug.Log("Using RawImage UI display for video");
            }
            else
            {
                // Fallback: Try camera mode
                Camera cam = GetComponent<Camera>();
                if (cam != null)
                {
                    // The camera fallback only works when this script sits on a Camera.
                    introVideo.renderMode = VideoRenderMode.CameraBackPlane;
                    introVideo.targetCamera = cam;
                    introVideo.aspectRatio = VideoAspectRatio.FitInside;
                    Debug.Log("Using Camera display for video");
                }
                else
                {
                    // With neither display the video still plays and the zoom still waits for it
                    // to end.
                    Debug.LogError("No Camera found and no RawImage assigned!");
                }
            }
            
            // Ensure video doesn't auto-play
            introVideo.playOnAwake = false;
            
            // Skip frames on low FPS to keep in sync
            introVideo.skipOnDrop = true;
            introVideo.waitForFirstFrame = true;
            
            // Subscribe to video finished event
            introVideo.loopPointReached += OnVideoFinished;
            introVideo.errorReceived += OnVideoError;
            
            // Stop any previous playback
            introVideo.Stop();
            
            // Prepare and play
            introVideo.Prepare();
            // Play waits for Prepare to finish; calling Play earlier could start before the first
            // frame is ready.
            StartCoroutine(PlayVideoWhenReady());
        }
        else
        {
            // If no video, start zoom immediately
            canStartZoom = true;
        }
    }

    void OnDestroy()
    {
        if (introVideo != null)
        {
            introVideo.loopPointReached -= OnVideoFinished;
            introVideo.errorReceived -= OnVideoError;
        }

        if (videoTexture != null)
        {
            videoTexture.Release();
        }
    }

    IEnumerator PlayVideoWhenReady()
    {
        // Wait until video is prepared
        while (!introVideo.isPrepared)
        {
            yield return null;
        }
        
        Debug.Log("Video prepared, starting playback...");
        introVideo.Play();
    }

    void OnVideoError(VideoPlayer vp, string message)
    {
        Debug.LogError("Video Error: " + message);
        // An error counts like the video ending, so the zoom never waits forever on a broken clip.
        canStartZoom = true; // Start zoom even if video fails

        // The frameless video display would cover the zoom and the menu
        if (videoDisplay != null)
        {
            videoDisplay.gameObject.SetActive(false);
        }
    }

    void OnVideoFinished(VideoPlayer vp)
    {
        canStartZoom = true;
        Debug.Log("Video finished, starting camera zoom...");
        
        // Hide video display when done
        if (videoDisplay != null)
        {
            videoDisplay.gameObject.SetActive(false);
        }
        
        // Or disable the camera displaying the video
        if (vp.gameObject != null && vp.gameObject != this.gameObject)
        {
            vp.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (isFinished || !canStartZoom) return;

        // 1. SmoothDamp provides that high-performance Lead-style movement
        transform.position = Vector3.SmoothDamp(
            transform.position, 
            targetPosition, 
            ref currentVelocity, 
            smoothTime, 
            maxSpeed
        );

        // 2. CALCULATE PROGRESS
        float totalDistance = Mathf.Abs(startZ - targetZ);
        // Progress is measured on Z only; with start already at targetZ it counts as 1, popping
        // the menu at once.
        float currentProgress = totalDistance > 0f
            ? Mathf.Clamp01(Mathf.Abs(startZ - transform.position.z) / totalDistance)
            : 1f;

        // 3. THE SYNC: Show menu at 50% (or whatever your slider is set to)
        if (!uiTriggered && currentProgress >= popUpThreshold)
        {
            uiTriggered = true;
            if (mainMenuUI != null)
            {
                mainMenuUI.SetActive(true);
                StartCoroutine(AnimateMenuPop());
            }
        }

        // 4. Check if we've reached the destination
        if (Vector3.Distance(transform.position, targetPosition) < 0.01f)
        {
            transform.position = targetPosition;
            isFinished = true;
        }
    }

    IEnumerator AnimateMenuPop()
    {
        // MENU ANIMATION 
        // Scale 0 to 1 over 0.6 seconds for that snappy 'professional' feel
        float duration = 0.6f;
        float elapsed = 0f;
        
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // Quarter sine eases out: halfway through time, scale is about 0.71.
            float scale = Mathf.Sin((elapsed / duration) * Mathf.PI * 0.5f);
            mainMenuUI.transform.localScale = new Vector3(scale, scale, scale);
            yield return null;
        }
        
        mainMenuUI.transform.localScale = Vector3.one;
        
        // Final step: Unlock mouse for interaction
        Cursor.visible = true;
        // Unlocked only after the pop, so the menu cannot be clicked while it grows.
        Cursor.lockState = CursorLockMode.None;
    }
}
