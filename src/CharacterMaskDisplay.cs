using UnityEngine;

/// <summary>
/// Controls visibility of precious masks on character's face.
/// Uses MaskCollectionManager events to show/hide masks progressively:
/// - Start: All hidden
/// - After collecting 1st mask: Show 1st mask
/// - After collecting 2nd mask: Hide 1st, Show 2nd mask
/// - After collecting 3rd mask: Hide 2nd, Show 3rd mask
/// </summary>
public class CharacterMaskDisplay : MonoBehaviour
{
    [Header("Character Face Masks")]
    [Tooltip("Assign mask GameObjects in order: Mask1, Mask2, Mask3")]
    [SerializeField] private GameObject[] characterMasks = new GameObject[3];
    
    [Header("Display Mode")]
    [Tooltip("Show only current mask (false) or accumulate all collected masks (true)")]
    [SerializeField] private bool showAllCollected = false;

    private MaskCollectionManager collectionManager;
    private int currentDisplayedMask = 0;

    private void Start()
    {
        // Find mask collection manager
        collectionManager = FindObjectOfType<MaskCollectionManager>();
        
        if (collectionManager == null)
        {
            Debug.LogError("CharacterMaskDisplay: MaskCollectionManager not found!");
            // Without the manager there is no registration, so no mask is ever shown and the
            // initial hide is skipped too.
            return;
        }

        // Register for mask collection events
        collectionManager.RegisterMaskDisplay(this);

        // Hide all masks at start
        HideAllMasks();
        
        Debug.Log($"CharacterMaskDisplay: Initialized with {characterMasks.Length} mask slots");
    }

    /// <summary>
    /// Hide all character masks
    /// </summary>
    private void HideAllMasks()
    {
        for (int i = 0; i < characterMasks.Length; i++)
        {
            if (characterMasks[i] != null)
            {
                characterMasks[i].SetActive(false);
                Debug.Log($"Character mask {i + 1}: Hidden");
            }
        }
    }

    /// <summary>
    /// Called when a mask is collected - triggered by MaskCollectionManager
    /// </summary>
    /// <param name="maskOrder">The order number of collected mask (1, 2, or 3)</param>
    public void OnMaskCollected(int maskOrder)
    {
        // Mask order is counted from 1, so order 1 uses slot 0. Out-of-range or unassigned slots
        // are logged and ignored, and the displayed mask is left unchanged.
        int arrayIndex = maskOrder - 1;  // Convert 1-based to 0-based index
        
        // Validate mask order
        if (arrayIndex < 0 || arrayIndex >= characterMasks.Length)
        {
            Debug.LogWarning($"CharacterMaskDisplay: Invalid mask order {maskOrder}");
            return;
        }

        if (characterMasks[arrayIndex] == null)
        {
            Debug.LogWarning($"CharacterMaskDisplay: Mask slot {maskOrder} is not assigned!");
            return;
        }

        if (showAllCollected)
        {
            // ACCUMULATE MODE: Show all collected masks (don't hide previous ones)
            characterMasks[arrayIndex].SetActive(true);
            Debug.Log($"<color=green>✓ Character mask {maskOrder} now visible! (Accumulated)</color>");
        }
        else
        {
            // REPLACE MODE: Hide all masks FIRST, then show only current CHARACTER mask
            Debug.Log($"<color=yellow>→ Hiding all previous masks before showing mask {maskOrder}</color>");
            
            // Every slot is hidden first, so exactly one mask is visible afterwards, even if mask
            // orders arrive out of sequence or the same one twice.
            for (int i = 0; i < characterMasks.Length; i++)
            {
                if (characterMasks[i] != null && characterMasks[i].activeSelf)
                {
                    characterMasks[i].SetActive(false);
                    Debug.Log($"<color=red>✗ Character Mask {i + 1} HIDDEN</color>");
                }
            }
            
            // NOW show the new CHARACTER mask only
            characterMasks[arrayIndex].SetActive(true);
            Debug.Log($"<color=green>★ CHARACTER MASK {maskOrder} NOW VISIBLE! (Previous masks hidden)</color>");
        }

        // The value is only recorded here. A rejected order never reaches this line.
        currentDisplayedMask = maskOrder;
    }

    /// <summary>
    /// Legacy method - called from MaskCollectionManager
    /// </summary>
    public void ShowMask(int maskOrder)
    {
        OnMaskCollected(maskOrder);
    }

    /// <summary>
    /// Show all three masks (for cutscene or special scenes)
    /// </summary>
    public void ShowAllMasks()
    {
        // This ignores showAllCollected and makes every assigned slot visible.
        for (int i = 0; i < characterMasks.Length; i++)
        {
            if (characterMasks[i] != null)
            {
                characterMasks[i].SetActive(true);
            }
        }
        
        Debug.Log("All character masks visible!");
    }

    private void OnValidate()
    {
        // Ensure array has 3 elements
        if (characterMasks == null || characterMasks.Length != 3)
        {
            System.Array.Resize(ref characterMasks, 3);
        }
    }
}
