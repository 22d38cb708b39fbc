/*
 * Drops a set of bricks when the player comes within range of this object, optionally shaking them
 * first and optionally resetting them later. Start records each brick's position and rotation in
 * arrays that share the bricks array's indexing, and makes every brick a held, kinematic physics
 * body. Update polls the player's distance and calls TriggerTrap, which leads through ShakeBricks
 * or straight to DropBricks. DropBricks starts one staggered DropBrick coroutine per brick and
 * schedules the sound and the optional ResetTrap. ResetTrap restores the stored transforms and
 * re-arms the flags, so the cycle can repeat.
 */
using UnityEngine;
using System.Collections;

public class FallingBrickTrap : MonoBehaviour
{
    [Header("Trap Settings")]
    [SerializeField] private GameObject[] bricks; // Array of brick GameObjects to drop
    [SerializeField] private bool instantKill = false; // If true, kills instantly. If false, damages by damageAmount
    [SerializeField] private float detectionRadius = 3f; // Distance to trigger trap

    [Header("Damage Settings")]
    [SerializeField] private int damageAmount = 30;

    [Header("Physics Settings")]
    [SerializeField] private float fallDelay = 0.3f; // Delay between bricks falling
    [SerializeField] private float gravityMultiplier = 2f;
    [SerializeField] private float randomRotationForce = 50f;

    [Header("Reset Settings")]
    [SerializeField] private bool canReset = false;
    [SerializeField] private float resetTime = 5f; // Time before trap resets (if enabled)

    [Header("Visual Feedback")]
    [SerializeField] private bool shakeBeforeFall = true;
    [SerializeField] private float shakeIntensity = 0.1f;
    [SerializeField] private float shakeDuration = 0.5f;

    [Header("Audio Settings")]
    [SerializeField] private float soundDelay = 2f; // Delay before playing falling brick sound

    private Transform player;
    /// <summary>
    /// Set as soon as the trap fires. It stops Update from triggering again while the shake
    /// coroutine is still running, before isActive is cleared.
    /// </summary>
    private bool isTriggered = false; // Prevent multiple triggers
    /// <summary>
    /// Cleared by DropBricks and set again only by ResetTrap. With canReset off, the trap fires
    /// once per scene load.
    /// </summary>
    private bool isActive = true; // Can the trap be triggered?
    private Vector3[] originalPositions;
    private Quaternion[] originalRotations;
    private Rigidbody[] brickRigidbodies;

    void Start()
    {
        // The player is looked up once by tag. If none is found, player stays null and Update
        // never triggers the trap.
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
        {
            player = playerObj.transform;
        }

        // Validate bricks array
        if (bricks == null || bricks.Length == 0)
        {
            Debug.LogWarning($"{gameObject.name}: No bricks assigned to FallingBrickTrap!");
            return;
        }

        // Count non-null bricks
        int validBricks = 0;
        foreach (GameObject brick in bricks)
        {
            if (brick != null) validBricks++;
        }

        if (validBricks == 0)
        {
            Debug.LogWarning($"{gameObject.name}: All brick references are null!");
            return;
        }

        // Initialize arrays
        originalPositions = new Vector3[bricks.Length];
        originalRotations = new Quaternion[bricks.Length];
        brickRigidbodies = new Rigidbody[bricks.Length];

        // Setup each brick
        for (int i = 0; i < bricks.Length; i++)
        {
            if (bricks[i] == null) continue;

            // Store original transform
            originalPositions[i] = bricks[i].transform.position;
            originalRotations[i] = bricks[i].transform.rotation;

            // Get or add Rigidbody
            Rigidbody rb = bricks[i].GetComponent<Rigidbody>();
            if (rb == null)
            {
                rb = bricks[i].AddComponent<Rigidbody>();
            }

            // Start as kinematic (won't fall until triggered)
            rb.isKinematic = true;
            rb.useGravity = false;
            brickRigidbodies[i] = rb;

            // Ensure it has a collider
            if (bricks[i].GetComponent<Collider>() == null)
            {
                bricks[i].AddComponent<BoxCollider>();
            }

            // Add falling damage component
            FallingBrickDamage damageComponent = bricks[i].GetComponent<FallingBrickDamage>();
            if (damageComponent == null)
            {
                damageComponent = bricks[i].AddComponent<FallingBrickDamage>();
            }
            // Passes the inspector's damage and kill settings to each brick's damage component,
            // whether that component already existed or was added just now.
            damageComponent.Setup(damageAmount, instantKill);
        }

        Debug.Log($"{gameObject.name}: Falling brick trap ready with {validBricks} bricks");
    }

    void Update()
    {
        if (!isActive || isTriggered || player == null) return;

        // Check if player is close enough
        float distance = Vector3.Distance(transform.position, player.position);
        if (distance <= detectionRadius)
        {
            TriggerTrap();
        }
    }

    private void TriggerTrap()
    {
        if (isTriggered) return;

        isTriggered = true;
        Debug.Log($"{gameObject.name}: Trap triggered! Bricks falling!");

        if (shakeBeforeFall)
        {
            StartCoroutine(ShakeBricks());
        }
        else
        {
            DropBricks();
        }
    }

    private IEnumerator ShakeBricks()
    {
        float elapsed = 0f;

        while (elapsed < shakeDuration)
        {
            elapsed += Time.deltaTime;

            // Shake all bricks
            for (int i = 0; i < bricks.Length; i++)
            {
                if (bricks[i] != null)
                {
                    // Each frame's offset is taken from the stored original position, not the
                    // current one, so the jitter never drifts. Every brick stays within
                    // shakeIntensity of where it started.
                    Vector3 randomOffset = Random.insideUnitSphere * shakeIntensity;
                    bricks[i].transform.position = originalPositions[i] + randomOffset;
                }
            }

            yield return null;
        }

        // Reset positions before dropping
        for (int i = 0; i < bricks.Length; i++)
        {
            if (bricks[i] != null)
            {
                // Snapping the bricks back to their original positions means each drop starts from
                // the recorded spot, not from the last random offset.
                bricks[i].transform.position = originalPositions[i];
            }
        }

        DropBricks();
    }

    private void DropBricks()
    {
        Debug.Log($"{gameObject.name}: Bricks falling - one time only!");
        
        // Play falling brick sound after delay
        Invoke(nameof(PlayFallingBrickSoundDelayed), soundDelay);
        
        for (int i = 0; i < bricks.Length; i++)
        {
            if (bricks[i] != null && brickRigidbodies[i] != null)
            {
                StartCoroutine(DropBrick(i));
            }
        }

        // Deactivate trap after dropping
        isActive = false;

        // Auto-reset after time (only if canReset is true)
        if (canReset)
        {
            // resetTime is counted from the moment of the drop, not from when the bricks land.
            // With fallDelay 0.3 and resetTime 5, some bricks may begin falling up to 0.3 s after
            // this timer starts.
            Invoke(nameof(ResetTrap), resetTime);
        }
    }

    private void PlayFallingBrickSoundDelayed()
    {
        AudioManager.Instance?.PlayFallingBrickSound();
    }

    private IEnumerator DropBrick(int index)
    {
        // Wait a random time before this brick falls (stagger effect)
        yield return new WaitForSeconds(Random.Range(0f, fallDelay));

        Rigidbody rb = brickRigidbodies[index];

        // Enable physics
        rb.isKinematic = false;
        rb.useGravity = true;
        rb.mass = 5f;
        rb.linearDamping = 0.1f;
        rb.angularDamping = 0.5f;

        // Add random rotation for realistic tumbling
        Vector3 randomTorque = new Vector3(
            Random.Range(-randomRotationForce, randomRotationForce),
            Random.Range(-randomRotationForce, randomRotationForce),
            Random.Range(-randomRotationForce, randomRotationForce)
        );
        // An impulse torque with each axis drawn from plus or minus randomRotationForce gives each
        // brick a different tumble.
        rb.AddTorque(randomTorque, ForceMode.Impulse);

        // Extra downward force
        rb.linearVelocity = Vector3.down * gravityMultiplier;
    }

    private void ResetTrap()
    {
        Debug.Log($"{gameObject.name}: Resetting trap");

        for (int i = 0; i < bricks.Length; i++)
        {
            if (bricks[i] != null && brickRigidbodies[i] != null)
            {
                Rigidbody rb = brickRigidbodies[i];

                // Reset to kinematic
                rb.isKinematic = true;
                rb.useGravity = false;
                // Velocities are cleared before the transform is restored, so a re-armed brick
                // holds still at its original spot.
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;

                // Reset position and rotation
                bricks[i].transform.position = originalPositions[i];
                bricks[i].transform.rotation = originalRotations[i];
            }
        }

        // Re-arming both flags lets Update trigger the trap again on the next frame if the player
        // is still within detectionRadius.
        isTriggered = false;
        isActive = true;
    }

    void OnDrawGizmosSelected()
    {
        // Draw detection radius
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, detectionRadius);

        // Draw lines to bricks
        if (bricks != null)
        {
            Gizmos.color = Color.cyan;
            foreach (GameObject brick in bricks)
            {
                if (brick != null)
                {
                    Gizmos.DrawLine(transform.position, brick.transform.position);
                }
            }
        }
    }
}
