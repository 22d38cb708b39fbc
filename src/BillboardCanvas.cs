using UnityEngine;

/// <summary>
/// Makes a world-space canvas always face the camera (billboard effect)
/// Attach this script to any canvas that should always face the player
/// </summary>
public class BillboardCanvas : MonoBehaviour
{
    [Header("Billboard Settings")]
    [SerializeField] private bool freezeXRotation = false;
    [SerializeField] private bool freezeYRotation = false;
    /// <summary>
    /// Z is frozen by default so the canvas does not roll with the camera.
    /// </summary>
    [SerializeField] private bool freezeZRotation = true;
    
    [Header("Offset Settings")]
    [SerializeField] private Vector3 rotationOffset = Vector3.zero;
    
    private Camera mainCamera;
    private Transform cameraTransform;

    private void Start()
    {
        // Cache the main camera reference
        mainCamera = Camera.main;
        
        if (mainCamera != null)
        {
            cameraTransform = mainCamera.transform;
        }
        else
        {
            Debug.LogWarning("BillboardCanvas: No main camera found!");
        }
    }

    /// <summary>
    /// Runs in LateUpdate so it faces the camera after the camera has moved this frame.
    /// </summary>
    private void LateUpdate()
    {
        if (cameraTransform == null) return;

        // Calculate direction to camera
        Vector3 directionToCamera = cameraTransform.position - transform.position;
        
        // Create rotation that faces the camera
        Quaternion targetRotation = Quaternion.LookRotation(-directionToCamera);
        
        // Apply freeze constraints
        Vector3 euler = targetRotation.eulerAngles;
        
        if (freezeXRotation)
            euler.x = transform.eulerAngles.x;
        
        if (freezeYRotation)
            euler.y = transform.eulerAngles.y;
        
        if (freezeZRotation)
            euler.z = transform.eulerAngles.z;
        
        // Apply the rotation with offset
        transform.rotation = Quaternion.Euler(euler + rotationOffset);
    }

    /// <summary>
    /// Alternative method: Simply look at camera (no constraints)
    /// </summary>
    public void SimpleBillboard()
    {
        if (cameraTransform == null) return;
        
        // Matches the camera's orientation instead of pointing at its position, so nearby canvases
        // stay parallel.
        transform.LookAt(transform.position + cameraTransform.rotation * Vector3.forward, 
                         cameraTransform.rotation * Vector3.up);
    }
}
