using UnityEngine;

/// <summary>
/// Simple mask that reveals when unlocked
/// Set up collider trigger on the mask or its children
/// </summary>
public class MaskCollectable : MonoBehaviour
{
    /// <summary>
    /// Order is the key this mask registers under in the manager and the number it reports on
    /// collection; each mask in the scene needs a distinct value, or the manager rejects the later
    /// one.
    /// </summary>
    [Header("Sequential Order")]
    [SerializeField] private int maskOrder = 1; // 1=First (War), 2=Second (Dare), 3=Third (Truth/Observation)
    
    [Header("Visual Settings")]
    [SerializeField] private float rotationSpeed = 30f;
    [SerializeField] private Vector3 rotationAxis = Vector3.up;

    [Header("Collection Settings")]
    [SerializeField] private float collectionRadius = 1.5f;
    /// <summary>
    /// The pull starts inside magnetDistance and moves at magnetSpeed units per second, so at 5 and
    /// 60 fps the mask closes about 0.083 units per frame.
    /// </summary>
    [SerializeField] private float magnetDistance = 3f;
    [SerializeField] private float magnetSpeed = 5f;

    private Transform player;
    private bool isCollected = false;

    /// <summary>
    /// Registration happens here in Start, so the manager's delayed initialization must run after
    /// every mask's Start for its dictionary to be complete.
    /// </summary>
    void Start()
    {
        // Find player
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
        {
            player = playerObj.transform;
        }

        // Setup collider as trigger
        SetupCollider();

        // REGISTER WITH COLLECTION MANAGER - ALWAYS REGISTER!
        MaskCollectionManager manager = FindObjectOfType<MaskCollectionManager>();
        if (manager != null)
        {
            Debug.Log($"<color=cyan>→ Registering {gameObject.name} (Order {maskOrder}) with manager...</color>");
            manager.RegisterMask(this);
            Debug.Log($"<color=green>✓ {gameObject.name} registered successfully!</color>");
        }
        else
        {
            Debug.LogError($"<color=red>✗ {gameObject.name}: MaskCollectionManager not found!</color>");
        }
        
        // Don't hide here - let the Manager control visibility
        // The manager will hide all except order 1 on Start
    }

    /// <summary>
    /// Every collider below this object becomes a trigger, so the player never bumps into the mask
    /// and pickup relies only on OnTriggerEnter.
    /// </summary>
    void SetupCollider()
    {
        // Set ALL colliders on this object and children to trigger mode
        Collider[] allColliders = GetComponentsInChildren<Collider>();
        foreach (Collider col in allColliders)
        {
            col.isTrigger = true;
            Debug.Log($"{gameObject.name}: Set {col.gameObject.name} collider to trigger");
        }

        // Also add a generous sphere collider on the root if needed
        Collider mainCol = GetComponent<Collider>();
        // With no collider on the root, a sphere of collectionRadius is added; an existing sphere
        // is only enlarged, never shrunk, e.g. radius 0.5 becomes 1.5.
        if (mainCol == null)
        {
            SphereCollider sphere = gameObject.AddComponent<SphereCollider>();
            sphere.radius = collectionRadius;
            sphere.isTrigger = true;
            Debug.Log($"{gameObject.name}: Added SphereCollider trigger for collection");
        }
        else
        {
            mainCol.isTrigger = true;
            // Ensure trigger radius is large enough
            if (mainCol is SphereCollider sphere)
            {
                sphere.radius = Mathf.Max(sphere.radius, collectionRadius);
            }
        }
    }

    void Update()
    {
        // Rotate
        transform.Rotate(rotationAxis.normalized * rotationSpeed * Time.deltaTime, Space.World);

        // Magnetic attraction to player
        if (!isCollected && player != null)
        {
            float distance = Vector3.Distance(transform.position, player.position);
            // The step is the full magnetSpeed * deltaTime even when the player is nearer than
            // that, which can carry the mask past the player before the trigger fires.
            if (distance <= magnetDistance)
            {
                Vector3 direction = (player.position - transform.position).normalized;
                transform.position += direction * magnetSpeed * Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// The isCollected check stops a second trigger from another collider on the same player from
    /// counting twice.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (isCollected) 
        {
            return;
        }
        
        // Player detection by tag
        if (!other.CompareTag("Player"))
        {
            return;
        }

        Collect();
    }

    /// <summary>
    /// The flag is set before notifying anyone so that a reentrant call returns at once.
    /// </summary>
    void Collect()
    {
        if (isCollected) return;

        isCollected = true;
        Debug.Log($"<color=green>{gameObject.name} (Order {maskOrder}): COLLECTED!</color>");

        // Play collection sound
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayMaskCollectSound();
        }

        // Notify collection manager
        MaskCollectionManager manager = FindObjectOfType<MaskCollectionManager>();
        if (manager != null)
        {
            manager.CollectMask(maskOrder);
        }
        else
        {
            Debug.LogWarning($"{gameObject.name}: MaskCollectionManager not found!");
        }

        // Deactivate this GameObject
        gameObject.SetActive(false);
        Debug.Log($"<color=yellow>{gameObject.name}: Hidden after collection</color>");
    }

    /// <summary>
    /// Reveal this mask (called by Manager for sequential unlock)
    /// </summary>
    public void Reveal()
    {
        // The inactive object is switched back on; registration from Start has already happened,
        // so the manager keeps its reference.
        gameObject.SetActive(true);
        Debug.Log($"<color=yellow>{gameObject.name} (Order {maskOrder}): NOW VISIBLE!</color>");
    }
    
    /// <summary>
    /// Get this mask's order (1, 2, or 3)
    /// </summary>
    public int GetMaskOrder()
    {
        return maskOrder;
    }
}
