using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class MenuCameraTransition : MonoBehaviour
{
    [Header("Movement Settings")]
    public float targetZ = -5f;      // The Z position where the maze starts
    public float moveSpeed = 2f;      // How fast the camera zooms in

    private bool isStarting = false;

    // This is called by your UI Button's OnClick() event
    public void StartZoomAndLoad()
    {
        // Guards against repeated clicks starting several transitions.
        if (!isStarting)
        {
            StartCoroutine(TransitionRoutine());
        }
    }

    IEnumerator TransitionRoutine()
    {
        isStarting = true;

        // Stop the intro zoom from moving the same camera, or neither move ever arrives; its menu
        // pop still finishes, as a disabled script's coroutines go on.
        AutoCameraZoom introZoom = GetComponent<AutoCameraZoom>();
        if (introZoom != null) introZoom.enabled = false;

        // Keep moving forward until we reach the target Z position
        Vector3 targetPosition = new Vector3(transform.position.x, transform.position.y, targetZ);

        // Distance shrinks by a fixed fraction each frame, so reaching 0.01 depends on moveSpeed
        // and frame time; a factor of zero never arrives.
        while (Vector3.Distance(transform.position, targetPosition) > 0.01f)
        {
            // Lerp (Linear Interpolation) smoothly moves the camera toward the goal
            transform.position = Vector3.Lerp(transform.position, targetPosition, moveSpeed * Time.deltaTime);
            
            yield return null; // Wait for the next frame
        }

        // Load the game scene once the zoom is complete
        SceneManager.LoadScene(1); 
    }
}
