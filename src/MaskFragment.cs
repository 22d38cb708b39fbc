using UnityEngine;

public class MaskFragment : MonoBehaviour
{
    [SerializeField] private MaskType belongsToMask;

    [SerializeField] private GameObject visual;
    [SerializeField] private Vector3 rotationAxis = Vector3.up;
    [SerializeField] private float rotationSpeed = 30f;
    
    private MaskManager maskManager;

    /// <summary>
    /// The visual defaults to the first child, or the object itself when it has none. The
    /// subscription lasts from Awake to OnDestroy, so a fragment that hides itself still hears the
    /// next mask change.
    /// </summary>
    void Awake()
    {
        maskManager = FindFirstObjectByType<MaskManager>();
        MaskManager.OnMaskChanged += OnMaskChanged;

        // Auto-detect visual (Truth only for now)
        if (visual == null)
        {
            if (transform.childCount > 0)
                visual = transform.GetChild(0).gameObject;
            else
                visual = gameObject;
        }
    }

    void OnDestroy()
    {
        MaskManager.OnMaskChanged -= OnMaskChanged;
    }

    /// <summary>
    /// The fragment starts shown only under the Truth mask, whether MaskManager's first broadcast
    /// came before or after this, and is counted toward its mask's required total; MaskManager must
    /// exist, or this throws.
    /// </summary>
    void Start()
    {
        if (visual != null)
            visual.SetActive(maskManager.CurrentMask == MaskType.Truth);

        maskManager.RegisterFragment(belongsToMask);
    }

    void Update()
    {
        // Don't rotate if rotationSpeed is 0
        if (rotationSpeed != 0)
        {
            transform.Rotate(rotationAxis.normalized * rotationSpeed * Time.deltaTime, Space.World);
        }
    }

    /// <summary>
    /// Visibility follows only the Truth mask, whatever mask the fragment belongs to.
    /// </summary>
    void OnMaskChanged(MaskType currentMask)
    {
        if (visual != null)
            visual.SetActive(currentMask == MaskType.Truth);
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        maskManager.CollectFragment(belongsToMask);
        // Destroying the object also unsubscribes through OnDestroy.
        Destroy(gameObject);
    }
}
