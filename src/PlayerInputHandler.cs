using UnityEngine;

/// <summary>
/// Reads the player's input each frame and hands it to the controller and the camera.
/// Attacks, invisibility and test mode read their own input.
/// </summary>
public class PlayerInputHandler : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private ThirdPersonController controller;
    [SerializeField] private ThirdPersonCamera playerCamera;

    [Header("Keys")]
    [SerializeField] private KeyCode jumpKey = KeyCode.Space;
    [SerializeField] private KeyCode sprintKey = KeyCode.LeftShift;

    private void Awake()
    {
        if (controller == null)
            controller = GetComponent<ThirdPersonController>();

        if (playerCamera == null)
            playerCamera = FindFirstObjectByType<ThirdPersonCamera>();
    }

    private void Update()
    {
        if (controller != null)
        {
            controller.SetMoveInput(new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical")));
            controller.SetSprintInput(Input.GetKey(sprintKey));

            // The controller clears the jump flag itself once the jump starts.
            if (Input.GetKeyDown(jumpKey))
                controller.SetJumpInput(true);
        }

        if (playerCamera != null)
        {
            playerCamera.SetLookInput(new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")));
            playerCamera.SetZoomInput(Input.mouseScrollDelta.y);
        }
    }
}
