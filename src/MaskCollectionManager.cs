/*
 * Runs a fixed-order mask hunt. Scene MaskCollectable objects register themselves by their order
 * number, and shortly after Start only the order-1 mask is left active. Each accepted CollectMask
 * call raises a running count, unlocks the ability tied to that order, refreshes the face display
 * and the UI, and reveals the mask whose order is one past the new count. When the count reaches
 * totalMasksRequired, the arrow traps are notified. The count only moves forward, so orders at or
 * below it are refused. Reveals look masks up in the registration dictionary and fall back to a
 * scene search.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// Manages mask collection based on actual masks in the map
/// Click to auto-find masks in scene
/// </summary>
public class MaskCollectionManager : MonoBehaviour
{
    /// <summary>
    /// Sets the finish line and the upper bound of the test loop, but the order-specific actions in
    /// CollectMask stay fixed to orders 1, 2 and 3 whatever this is set to.
    /// </summary>
    [Header("Collection Settings")]
    [SerializeField] private int totalMasksRequired = 3;
    
    [Header("Map Mask Objects")]
    [Tooltip("Assign mask GameObjects in the map in order: Mask1, Mask2, Mask3")]
    public GameObject[] mapMaskObjects = new GameObject[3];

    /// <summary>
    /// Despite the field name, this object is switched on in Start and switched off when order 3 is
    /// collected, so it acts as a barrier until the third mask.
    /// </summary>
    [Header("Special GameObject Activation")]
    [Tooltip("GameObject to activate when 3rd mask is collected")]
    [SerializeField] private GameObject objectToActivateOnThirdMask;

    [Header("Testing")]
    [Tooltip("Press T in Play mode to instantly collect all masks for testing")]
    [SerializeField] private bool enableTestMode = true;
    /// <summary>
    /// Update checks this key every frame while enableTestMode is set.
    /// </summary>
    [SerializeField] private KeyCode testCollectKey = KeyCode.T;

    [Header("UI (Optional)")]
    [SerializeField] private TextMeshProUGUI collectionText;

    /// <summary>
    /// Counts accepted collections, not the highest order seen. Order-specific actions read the
    /// maskOrder argument, while reveals, UI text and the finish check read this count.
    /// </summary>
    private int masksCollected = 0;
    /// <summary>
    /// Keyed by mask order. The first mask to register an order keeps it and later ones are
    /// refused, so each key maps to exactly one mask.
    /// </summary>
    private Dictionary<int, MaskCollectable> registeredMasks = new Dictionary<int, MaskCollectable>();
    /// <summary>
    /// Stays null until RegisterMaskDisplay is called, and CollectMask then only logs a warning
    /// instead of updating the face.
    /// </summary>
    private CharacterMaskDisplay maskDisplay;

    /// <summary>
    /// Start only prepares the barrier and schedules InitializeFirstMask 0.1 seconds later, a delay
    /// in time rather than one frame. Masks that were active at load run their own Start and
    /// register within that window.
    /// </summary>
    void Start()
    {
        // ACTIVATE THE OBJECT TO TEST (cage/barrier)
        if (objectToActivateOnThirdMask != null)
        {
            // Forced active at scene start, so the barrier blocks whatever its saved active state
            // was.
            objectToActivateOnThirdMask.SetActive(true);
            Debug.Log("<color=cyan>═══════════════════════════════════════</color>");
            Debug.Log("<color=cyan>🔒 CAGE INITIALIZED - BLOCKING PATH</color>");
            Debug.Log($"<color=cyan>Cage: {objectToActivateOnThirdMask.name}</color>");
            Debug.Log("<color=cyan>Status: ACTIVE (will disappear on 3rd mask)</color>");
            Debug.Log("<color=cyan>═══════════════════════════════════════</color>");
        }
        
        // Wait a frame for all masks to register, then initialize
        Invoke(nameof(InitializeFirstMask), 0.1f);
    }

    void Update()
    {
        // Test mode - press T to collect all masks
        if (enableTestMode && Input.GetKeyDown(testCollectKey))
        {
            TestCollectAllMasks();
        }
    }

    /// <summary>
    /// Calls CollectMask directly for each order above the current count, so orders already
    /// collected are skipped; with masksCollected at 1 and a total of 3 it collects orders 2 and 3.
    /// This path bypasses MaskCollectable.Collect, so no collect sound plays and the mask objects
    /// are not deactivated by it.
    /// </summary>
    void TestCollectAllMasks()
    {
        Debug.Log("<color=magenta>═══════════════════════════════════════</color>");
        Debug.Log("<color=magenta>🧪 TEST MODE: Collecting all masks!</color>");
        Debug.Log("<color=magenta>═══════════════════════════════════════</color>");

        // Collect masks 1, 2, 3 in order
        for (int i = 1; i <= totalMasksRequired; i++)
        {
            // Each accepted CollectMask raises masksCollected by one, so this check already sees
            // the collections made in earlier iterations.
            if (masksCollected < i)
            {
                CollectMask(i);
            }
        }

        Debug.Log($"<color=magenta>✓ Test complete - All {totalMasksRequired} masks collected!</color>");
    }

    /// <summary>
    /// Initialize the first mask after a slight delay (WAR MASK - Order 1)
    /// </summary>
    void InitializeFirstMask()
    {
        // Find all masks with order 1 and activate them
        MaskCollectable[] allMasks = FindObjectsOfType<MaskCollectable>(true);
        
        // The search passes true, so inactive masks are found as well. A mask inactive from load
        // never ran its Start, so it is missing from registeredMasks even though it is shown or
        // hidden here.
        Debug.Log($"<color=yellow>=== Initializing Masks: Found {allMasks.Length} masks ===</color>");
        
        foreach (MaskCollectable mask in allMasks)
        {
            int maskOrder = mask.GetMaskOrder();
            
            // Visibility goes by each mask's own order rather than by registration, so two masks
            // sharing order 1 would both be shown.
            if (maskOrder == 1)
            {
                // Show WAR MASK (first mask)
                mask.gameObject.SetActive(true);
                Debug.Log($"<color=green>✓ Mask {maskOrder}: Set to VISIBLE (first mask)</color>");
            }
            else
            {
                // Hide all other masks (DARE MASK and OBSERVATION MASK)
                mask.gameObject.SetActive(false);
                Debug.Log($"Mask {maskOrder}: Hidden (waiting)");
            }
        }
    }

    /// <summary>
    /// Register a mask with this manager
    /// </summary>
    public void RegisterMask(MaskCollectable mask)
    {
        // Masks call this from their own Start, and RevealNextMask calls it for masks its fallback
        // search finds.
        int maskOrder = mask.GetMaskOrder();
        
        // CHECK FOR DUPLICATE IDs
        if (registeredMasks.ContainsKey(maskOrder))
        {
            Debug.LogError($"<color=red>⚠️ DUPLICATE MASK ORDER DETECTED! ⚠️</color>");
            Debug.LogError($"<color=red>Mask '{mask.gameObject.name}' has Order {maskOrder}, but another mask already has this order!</color>");
            Debug.LogError($"<color=red>Existing mask: '{registeredMasks[maskOrder].gameObject.name}'</color>");
            Debug.LogError($"<color=red>FIX: Change mask orders to 1, 2, 3 (each mask needs a unique order!)</color>");
            // A rejected mask is stored nowhere, so RevealNextMask's dictionary lookup can never
            // reveal it, though InitializeFirstMask still shows or hides it by search.
            return; // REJECT DUPLICATE!
        }
        
        registeredMasks.Add(maskOrder, mask);
        Debug.Log($"✓ Registered mask '{mask.gameObject.name}' with order {maskOrder}");
    }
    
    /// <summary>
    /// Register the character mask display for visual feedback
    /// </summary>
    public void RegisterMaskDisplay(CharacterMaskDisplay display)
    {
        // A later call replaces the earlier display, so only the last registered display is
        // updated per collection.
        maskDisplay = display;
        Debug.Log($"CharacterMaskDisplay registered with MaskCollectionManager");
    }

    /// <summary>
    /// Get the current mask order that should be collected
    /// </summary>
    public int GetCurrentMaskOrder()
    {
        // With nothing collected this returns 1; after two collections it returns 3, the same
        // order RevealNextMask looks up.
        return masksCollected + 1; // Next mask to collect
    }

    /// <summary>
    /// Accepts any order above the current count, not only the next one. With masksCollected at 0,
    /// order 3 is accepted: the count becomes 1, the order-3 actions run, and mask 2 is revealed.
    /// </summary>
    public void CollectMask(int maskOrder)
    {
        // CHECK IF ALREADY COLLECTED
        if (maskOrder <= masksCollected)
        {
            Debug.LogWarning($"<color=orange>⚠️ MASK ORDER {maskOrder} ALREADY COLLECTED!</color>");
            Debug.LogWarning($"<color=orange>This mask should have Order {masksCollected + 1}, not Order {maskOrder}</color>");
            Debug.LogWarning($"<color=orange>Current progress: {masksCollected}/{totalMasksRequired} masks collected</color>");
            Debug.LogWarning($"<color=orange>FIX: In Unity Inspector, change this mask's Order to {masksCollected + 1}</color>");
            return; // REJECT DUPLICATE COLLECTION!
        }

        // The count moves by exactly one per accepted call, whatever order was passed.
        masksCollected++;
        
        Debug.Log($"<color=cyan>═══════════════════════════════════════</color>");
        Debug.Log($"<color=cyan>★★★ MASK {maskOrder} COLLECTED! ★★★</color>");
        Debug.Log($"<color=cyan>Total Collected: {masksCollected}/{totalMasksRequired}</color>");
        Debug.Log($"<color=cyan>═══════════════════════════════════════</color>");

        // SPECIAL ACTIONS FOR FIRST MASK (WAR)
        if (maskOrder == 1)
        {
            Debug.Log($"<color=yellow>→ Searching for WarMaskAbility...</color>");
            // FindFirstObjectByType excludes inactive objects by default, so an ability component
            // on an inactive object is reported as not found.
            WarMaskAbility warAbility = FindFirstObjectByType<WarMaskAbility>();
            if (warAbility != null)
            {
                Debug.Log($"<color=green>✓ WarMaskAbility found! Unlocking...</color>");
                warAbility.UnlockAbility();
            }
            else
            {
                Debug.LogWarning($"<color=red>✗ WarMaskAbility not found in scene!</color>");
            }
        }

        // SPECIAL ACTIONS FOR SECOND MASK (DARE/DOUBT)
        if (maskOrder == 2)
        {
            Debug.Log($"<color=yellow>→ Searching for DareMaskAbility...</color>");
            DareMaskAbility dareAbility = FindFirstObjectByType<DareMaskAbility>();
            if (dareAbility != null)
            {
                Debug.Log($"<color=green>✓ DareMaskAbility found! Unlocking full lighting...</color>");
                dareAbility.UnlockFullLighting();
            }
            else
            {
                Debug.LogWarning($"<color=red>✗ DareMaskAbility not found in scene!</color>");
            }
        }

        // ★★★ SPECIAL ACTIONS FOR THIRD MASK (OBSERVATION) ★★★
        if (maskOrder == 3 && objectToActivateOnThirdMask != null)
        {
            Debug.Log($"<color=green>═══════════════════════════════════════</color>");
            Debug.Log($"<color=green>🔓 3RD MASK COLLECTED - UNLOCKING CAGE!</color>");
            Debug.Log($"<color=green>Cage: {objectToActivateOnThirdMask.name}</color>");
            Debug.Log($"<color=green>Action: DEACTIVATING (removing barrier)</color>");
            Debug.Log($"<color=green>═══════════════════════════════════════</color>");
            // When this field is unset the whole block is skipped, and only the ability unlock
            // below runs for order 3.
            objectToActivateOnThirdMask.SetActive(false);
            Debug.Log($"<color=green>✓ Cage removed - path is now open!</color>");
        }

        // SPECIAL ACTIONS FOR THIRD MASK (OBSERVATION - Invisible Amulet)
        if (maskOrder == 3)
        {
            Debug.Log($"<color=yellow>→ Searching for InvisibleMaskAbility...</color>");
            InvisibleMaskAbility invisAbility = FindFirstObjectByType<InvisibleMaskAbility>();
            if (invisAbility != null)
            {
                Debug.Log($"<color=green>✓ InvisibleMaskAbility found! Unlocking...</color>");
                invisAbility.UnlockAbility();
            }
            else
            {
                Debug.LogWarning($"<color=red>✗ InvisibleMaskAbility not found in scene!</color>");
            }
        }

        // UPDATE CHARACTER MASK DISPLAY
        Debug.Log($"<color=yellow>→ Updating character mask display...</color>");
        if (maskDisplay != null)
        {
            Debug.Log($"<color=green>✓ CharacterMaskDisplay found! Updating face mask...</color>");
            // The display receives the order of the mask just collected, not the running count.
            maskDisplay.OnMaskCollected(maskOrder);
        }
        else
        {
            Debug.LogWarning($"<color=red>✗ CharacterMaskDisplay not registered! Character mask won't appear.</color>");
        }

        // Update canvas manager
        if (CanvasManager.Instance != null)
        {
            // CanvasManager is reached through its static Instance and gets count and total, such
            // as 2 and 3 after the second collection.
            CanvasManager.Instance.UpdateMaskCollection(masksCollected, totalMasksRequired);
        }

        // Update UI text if available
        if (collectionText != null)
        {
            // After the second accepted collection with a total of 3, this reads "Masks: 2/3".
            collectionText.text = $"Masks: {masksCollected}/{totalMasksRequired}";
        }

        // Reveal next mask in sequence
        if (masksCollected < totalMasksRequired)
        {
            // This check and the next are exclusive: below the total the next mask is revealed,
            // and at or past it the traps are handled and nothing more is revealed.
            RevealNextMask();
        }

        // Check if all collected
        if (masksCollected >= totalMasksRequired)
        {
            // Orders above the count are still accepted after the total is reached, so each such
            // call runs this again.
            OnAllMasksCollected();
        }
    }

    /// <summary>
    /// Reveal the next mask in sequence (Order 1→2→3)
    /// </summary>
    void RevealNextMask()
    {
        // After the first collection masksCollected is 1, so order 2 is looked up here.
        int nextOrder = masksCollected + 1; // Which mask to reveal next
        
        Debug.Log($"<color=cyan>═══════════════════════════════════════</color>");
        Debug.Log($"<color=cyan>🔍 Attempting to reveal NEXT MASK #{nextOrder}</color>");
        
        if (registeredMasks.ContainsKey(nextOrder))
        {
            MaskCollectable nextMask = registeredMasks[nextOrder];
            // A registered mask whose object was destroyed compares equal to null under Unity's
            // object equality, which this check catches.
            if (nextMask != null)
            {
                nextMask.Reveal();
                Debug.Log($"<color=green>✓ SUCCESS: Mask {nextOrder} is now VISIBLE!</color>");
            }
            else
            {
                Debug.LogError($"<color=red>✗ ERROR: Mask {nextOrder} is NULL!</color>");
            }
        }
        else
        {
            Debug.LogError($"<color=red>✗ ERROR: No mask registered with order {nextOrder}!</color>");
            Debug.LogError($"<color=red>Registered masks: {string.Join(", ", registeredMasks.Keys)}</color>");
            Debug.LogError($"<color=red>FIX: Make sure you have a mask with Order={nextOrder} in the scene!</color>");
            
            // TRY TO FIND IT MANUALLY
            Debug.Log($"<color=yellow>→ Searching for unregistered masks...</color>");
            // Covers masks missing from the dictionary, such as one inactive from load that never
            // ran Start; passing true includes inactive objects.
            MaskCollectable[] allMasks = FindObjectsOfType<MaskCollectable>(true);
            foreach (MaskCollectable mask in allMasks)
            {
                if (mask.GetMaskOrder() == nextOrder)
                {
                    Debug.Log($"<color=green>✓ FOUND unregistered mask '{mask.gameObject.name}' with order {nextOrder}!</color>");
                    // Registering before revealing stores the mask for later lookups. The early
                    // return below skips the closing divider log.
                    RegisterMask(mask);
                    mask.Reveal();
                    Debug.Log($"<color=green>✓ Mask registered and revealed!</color>");
                    return;
                }
            }
            Debug.LogError($"<color=red>✗ No mask with order {nextOrder} found in scene!</color>");
        }
        Debug.Log($"<color=cyan>═══════════════════════════════════════</color>");
    }

    void OnAllMasksCollected()
    {
        Debug.Log("=== ALL 3 MASKS COLLECTED! Hiding all arrows ===");
        
        // Hide all arrow traps (controller version)
        ArrowTrapController[] trapControllers = FindObjectsOfType<ArrowTrapController>();
        // FindObjectsOfType without the include-inactive flag returns only active components, so
        // traps inactive at this moment are not notified.
        foreach (ArrowTrapController trapController in trapControllers)
        {
            trapController.OnAllMasksCollected();
        }
        
        // Hide all arrow traps
        ArrowTrap[] traps = FindObjectsOfType<ArrowTrap>();
        // Both trap kinds are notified, so a scene may use either or both.
        foreach (ArrowTrap trap in traps)
        {
            trap.OnAllMasksCollected();
        }
    }

    /// <summary>
    /// Check if all masks have been collected
    /// </summary>
    public bool AreAllMasksCollected()
    {
        // Uses >= so a count past the total still reads as complete.
        return masksCollected >= totalMasksRequired;
    }

    /// <summary>
    /// Get the number of masks collected
    /// </summary>
    public int GetCollectedCount()
    {
        return masksCollected;
    }

    /// <summary>
    /// Get the total number of masks required
    /// </summary>
    public int GetTotalRequired()
    {
        return totalMasksRequired;
    }
}
