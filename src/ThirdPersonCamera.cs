using UnityEngine;

/// <summary>
/// ThirdPersonCamera
/// </summary>
public class ThirdPersonCamera : MonoBehaviour
{
    [Header("Target")]
    [SerializeField] Transform target;
    [SerializeField] Vector3 targetOffset = new Vector3(0, 1.6f, 0); // head height

    [Header("Camera Settings")]
    [SerializeField] float mouseSensitivity = 1f;
    [SerializeField] float distance = 5f;
    [SerializeField] float rotationSmoothTime = 0.05f; // Faster response
    [SerializeField] float positionSmoothTime = 0.1f;

    [Header("Vertical Clamp")]
    [SerializeField] float minPitch = -30f;
    [SerializeField] float maxPitch = 65f;

    [Header("Collision Settings")]
    [SerializeField] float collisionRadius = 0.3f;
    [SerializeField] float collisionMinDistance = 1f; // Minimum distance from target
    [SerializeField] LayerMask collisionLayers = ~0; // All layers by default
    [SerializeField] float collisionSmoothTime = 0.1f; // Faster collision response

    [Header("Death Camera Effect")]
    [SerializeField] float deathRotationSpeed = 20f; // degrees per second
    [SerializeField] float deathCameraDistance = 4f;
    [SerializeField] float deathCameraPitch = 10f;

    float yaw;
    float pitch;

    float targetYaw;
    float targetPitch;

    // Velocity references (required for SmoothDamp)
    float yawVelocity;
    float pitchVelocity;

    Vector2 lookInput;

    // Collision state
    float currentDistance;
    float distanceVelocity;
    Vector3 currentPosition;
    Vector3 positionVelocity;

    // Death camera state
    bool isDeathCameraActive = false;
    float deathCameraTimer = 0f;

    void Start()
    {
        // Initialize current distance and position
        currentDistance = distance;
        // currentPosition stays at zero when there is no target; LateUpdate does nothing until one
        // is set.
        if (target != null)
        {
            currentPosition = transform.position;
        }
    }

    void LateUpdate()
    {
        if (target == null) return;

        // Check if death camera is active
        if (isDeathCameraActive)
        {
            // Dramatic rotation around the player
            deathCameraTimer += Time.deltaTime;

            // Circular rotation around player
            targetYaw += deathRotationSpeed * Time.deltaTime;

            // Slowly tilt camera for dramatic effect
            targetPitch = Mathf.Lerp(targetPitch, deathCameraPitch, Time.deltaTime * 2f);

            // Pull camera back for wider view
            distance = Mathf.Lerp(distance, deathCameraDistance, Time.deltaTime * 2f);
        }
        else
        {
            // Normal camera control
            targetYaw += lookInput.x * mouseSensitivity * Time.deltaTime * 50f;
            targetPitch -= lookInput.y * mouseSensitivity * Time.deltaTime * 50f;

            // Only normal mode clamps pitch; the death camera steers pitch to deathCameraPitch
            // itself.
            targetPitch = Mathf.Clamp(targetPitch, minPitch, maxPitch);
        }

        // ROTATION - smooth interpolation
        yaw = Mathf.SmoothDampAngle(yaw, targetYaw, ref yawVelocity, rotationSmoothTime);
        pitch = Mathf.SmoothDampAngle(pitch, targetPitch, ref pitchVelocity, rotationSmoothTime);

        Quaternion rotation = Quaternion.Euler(pitch, yaw, 0);
        Vector3 targetPos = target.position + targetOffset;

        // Calculate ideal camera position
        Vector3 idealPosition = targetPos - rotation * Vector3.forward * distance;

        // COLLISION DETECTION - prevent camera from going through walls
        float adjustedDistance = distance;

        // SphereCast from target to ideal position to check for obstacles
        if (Physics.SphereCast(targetPos, collisionRadius, (idealPosition - targetPos).normalized,
            out RaycastHit hit, distance, collisionLayers))
        {
            // Hit something - adjust camera distance
            adjustedDistance = Mathf.Max(hit.distance - collisionRadius, collisionMinDistance);
        }

        // Smoothly adjust the actual distance for collision
        currentDistance = Mathf.SmoothDamp(currentDistance, adjustedDistance,
            ref distanceVelocity, collisionSmoothTime);

        // Calculate final position with collision adjustment
        Vector3 desiredPosition = targetPos - rotation * Vector3.forward * currentDistance;

        // Smoothly move camera position (additional smoothing)
        currentPosition = Vector3.SmoothDamp(currentPosition, desiredPosition,
            ref positionVelocity, positionSmoothTime);

        transform.SetPositionAndRotation(currentPosition, rotation);
        // LookAt overrides the rotation that was just set, so the camera points at targetPos even
        // while its position lags.
        transform.LookAt(targetPos);
    }

    public void SetLookInput(Vector2 input)
    {
        lookInput = input;
    }

    /// <summary>
    /// The wheel changes the distance by one unit per unit of input, clamped to 2–8.
    /// </summary>
    public void SetZoomInput(float input)
    {
        // Mouse wheel scroll to zoom in/out
        distance = Mathf.Clamp(distance - input, 2f, 8f);
    }

    // Activate death camera effect - dramatic rotation around player
    public void ActivateDeathCamera()
    {
        // The death camera also overwrites distance, and DeactivateDeathCamera does not put the
        // old value back.
        isDeathCameraActive = true;
        deathCameraTimer = 0f;

        // Clear input to prevent player control
        lookInput = Vector2.zero;

        Debug.Log("Death camera activated - rotating around player");
    }

    // Deactivate death camera (useful for resets)
    public void DeactivateDeathCamera()
    {
        isDeathCameraActive = false;
        Debug.Log("Death camera deactivated");
    }
}
