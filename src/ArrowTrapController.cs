using UnityEngine;

/// <summary>
/// Controls arrow trap with visibility and deadly state tied to mask collection.
/// Handles arrows visibility based on all masks collected state.
/// Attach to a GameObject in your maze scene (e.g., "TrapManager").
/// </summary>
public class ArrowTrapController : MonoBehaviour
{
    [Header("Arrow Settings")]
    [SerializeField] private GameObject[] arrows;

    [Header("Trap Behavior")]
    [SerializeField] private bool requireAllMasks = true;

    private MaskCollectionManager maskManager;
    /// <summary>
    /// Starts deadly so a touch before Start or without a mask manager still kills; Update
    /// recomputes it every frame.
    /// </summary>
    private bool arrowsAreDeadly = true;

    private void Start()
    {
        // Find the mask manager
        maskManager = FindObjectOfType<MaskCollectionManager>();
        
        // Without a manager UpdateArrowState takes its first branch each frame, keeping arrows
        // shown and deadly.
        if (maskManager == null)
        {
            Debug.LogWarning($"{gameObject.name}: MaskCollectionManager not found! Arrows will always be deadly.");
        }

        // Setup arrows' collision and trigger
        SetupArrows();

        // Initial state check
        UpdateArrowState();
    }

    /// <summary>
    /// Setup arrows' collision and trigger
    /// </summary>
    private void SetupArrows()
    {
        if (arrows == null || arrows.Length == 0)
        {
            Debug.LogWarning($"{gameObject.name}: No arrows assigned!");
            return;
        }

        foreach (var arrow in arrows)
        {
            // Null slots in the inspector array are skipped here, in ShowAllArrows and in the
            // gizmos.
            if (arrow == null) continue;

            // Ensure arrow has a collider
            Collider arrowCollider = arrow.GetComponent<Collider>();
            // An existing collider is reused and switched to a trigger, so OnTriggerEnter fires
            // instead of a physical block.
            if (arrowCollider == null)
            {
                BoxCollider newCollider = arrow.AddComponent<BoxCollider>();
                newCollider.isTrigger = true;
            }
            else
            {
                arrowCollider.isTrigger = true;
            }

            // Ensure arrow has the trigger component
            ArrowTrigger trigger = arrow.GetComponent<ArrowTrigger>();
            if (trigger == null)
            {
                trigger = arrow.AddComponent<ArrowTrigger>();
            }

            // Tell the trigger about this controller
            trigger.SetTrapController(this);
        }

        // Counts the whole array, including null slots that were skipped.
        Debug.Log($"{gameObject.name}: Setup {arrows.Length} arrows");
    }

    private void Update()
    {
        // Polled every frame, so the state follows mask collection even if OnAllMasksCollected is
        // never called.
        UpdateArrowState();
    }

    /// <summary>
    /// Update visibility and deadly state based on mask collection
    /// </summary>
    private void UpdateArrowState()
    {
        // requireAllMasks off means arrows stay shown and deadly no matter how many masks are
        // collected.
        if (maskManager == null || !requireAllMasks)
        {
            arrowsAreDeadly = true;
            ShowAllArrows(true);
            return;
        }

        bool allMasksCollected = maskManager.AreAllMasksCollected();

        // Deadly when NOT all masks collected
        arrowsAreDeadly = !allMasksCollected;

        // Visible when NOT all masks collected
        ShowAllArrows(!allMasksCollected);
    }

    /// <summary>
    /// Show or hide all arrows
    /// </summary>
    private void ShowAllArrows(bool show)
    {
        if (arrows == null) return;

        foreach (var arrow in arrows)
        {
            // Only calls SetActive on a change, since this runs every frame.
            if (arrow != null && arrow.activeSelf != show)
            {
                arrow.SetActive(show);
            }
        }
    }

    /// <summary>
    /// Called by ArrowTrigger when player enters
    /// </summary>
    public void OnPlayerTouchArrow(GameObject player)
    {
        // Hidden arrows are inactive and cannot fire triggers, so this mostly guards a touch in
        // the same frame the last mask is collected.
        if (!arrowsAreDeadly)
        {
            Debug.Log($"{gameObject.name}: Arrow touched but not deadly (all masks collected)");
            return;
        }

        PlayerHealth playerHealth = player.GetComponent<PlayerHealth>();
        if (playerHealth != null)
        {
            Debug.Log($"{gameObject.name}: Arrow hit player - INSTANT DEATH!");
            playerHealth.InstantDeath();
        }
    }

    /// <summary>
    /// Called when all masks are collected (optional event hook)
    /// </summary>
    public void OnAllMasksCollected()
    {
        Debug.Log($"{gameObject.name}: All masks collected! Hiding arrows.");
        // Recomputes from the manager's state rather than forcing arrows off, so the result still
        // depends on AreAllMasksCollected.
        UpdateArrowState();
    }

    private void OnDrawGizmos()
    {
        if (arrows == null || arrows.Length == 0) return;

        // Draw arrow positions
        Gizmos.color = arrowsAreDeadly ? Color.red : Color.green;
        // Color shows the last computed state; in edit mode that is the deadly default.
        foreach (var arrow in arrows)
        {
            if (arrow != null)
            {
                Gizmos.DrawWireCube(arrow.transform.position, Vector3.one * 0.5f);
            }
        }
    }
}
