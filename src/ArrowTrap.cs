/*
 * Drives a group of arrow objects as a trap whose danger depends on mask collection. Start caches
 * the MaskCollectionManager, gives each arrow a trigger collider and an ArrowTrigger that points
 * back to this trap, then applies the first state. UpdateTrapState then runs every frame. With no
 * manager, or with requiresAllMasks off, the arrows stay shown and deadly. Otherwise they stay
 * shown and deadly until all masks are collected, and are then hidden. OnPlayerTouchArrow kills
 * the player while isDeadly holds, and otherwise applies fixed damage.
 */
using UnityEngine;

public class ArrowTrap : MonoBehaviour
{
    [Header("Arrow Objects")]
    [SerializeField] private GameObject[] arrows;

    [Header("Trap Settings")]
    [SerializeField] private bool requiresAllMasks = true;

    [SerializeField] private int damageIfMasksCollected = 20;

    [Header("Visual Feedback")]
    [SerializeField] private Color safeColor = Color.green;

    [SerializeField] private Color dangerColor = Color.red;

    private MaskCollectionManager maskCollectionManager;
    /// <summary>
    /// Starts true so the trap counts as deadly before the first state update; arrow colors, gizmos
    /// and touch handling all read it.
    /// </summary>
    private bool isDeadly = true;

    private void Start()
    {
        Debug.Log($"=== {gameObject.name} ArrowTrap STARTING ===");

        // Looked up only once here, so a null result makes every later UpdateTrapState fall back
        // to the deadly state.
        maskCollectionManager = FindObjectOfType<MaskCollectionManager>();

        if (maskCollectionManager == null)
        {
            Debug.LogWarning(
                $"{gameObject.name}: MaskCollectionManager not found! Trap will always be deadly.");
        }
        else
        {
            Debug.Log($"{gameObject.name}: MaskCollectionManager found successfully!");
        }

        Debug.Log($"{gameObject.name}: requiresAllMasks = {requiresAllMasks}");

        SetupArrowColliders();

        UpdateTrapState();
    }

    private void SetupArrowColliders()
    {
        if (arrows == null || arrows.Length == 0)
        {
            Debug.LogWarning($"{gameObject.name}: No arrows assigned to trap!");
            return;
        }

        foreach (GameObject arrow in arrows)
        {
            if (arrow == null)
                continue;

            // Any existing collider type is reused and a BoxCollider is added only when there is
            // none; either way isTrigger is forced so that contact raises trigger events instead
            // of blocking.
            Collider col = arrow.GetComponent<Collider>();
            if (col == null)
            {
                col = arrow.AddComponent<BoxCollider>();
                Debug.Log($"Added BoxCollider to {arrow.name}");
            }

            col.isTrigger = true;

            ArrowTrigger trigger = arrow.GetComponent<ArrowTrigger>();
            if (trigger == null)
            {
                trigger = arrow.AddComponent<ArrowTrigger>();
            }
            // Called for both reused and newly added ArrowTrigger components, so each arrow
            // reports back to this trap.
            trigger.SetTrapManager(this);
        }
    }

    private void Update()
    {
        // Polling every frame keeps the arrows in sync even when OnAllMasksCollected is never
        // called.
        UpdateTrapState();
    }

    private void UpdateTrapState()
    {
        if (maskCollectionManager == null)
        {
            Debug.LogWarning(
                $"{gameObject.name}: MaskCollectionManager is NULL in UpdateTrapState!");
            isDeadly = true;
            SetAllArrowsVisible(true);
            UpdateAllArrowColors();
            return;
        }

        if (!requiresAllMasks)
        {
            Debug.Log($"{gameObject.name}: requiresAllMasks is FALSE, trap always deadly");
            isDeadly = true;
            SetAllArrowsVisible(true);
            UpdateAllArrowColors();
            return;
        }

        bool allMasksCollected = maskCollectionManager.AreAllMasksCollected();

        // While AreAllMasksCollected returns false, isDeadly is true and the arrows are active;
        // once it returns true, isDeadly is false and the arrows are deactivated.
        isDeadly = !allMasksCollected;

        Debug.Log(
            $"{gameObject.name}: All masks collected = {allMasksCollected}, " +
            $"Arrows visible = {!allMasksCollected}");

        SetAllArrowsVisible(!allMasksCollected);

        UpdateAllArrowColors();
    }

    /// <summary>
    /// Forces an immediate re-evaluation instead of waiting for the next Update.
    /// </summary>
    public void OnAllMasksCollected()
    {
        Debug.Log(
            $"{gameObject.name}: Received notification - all masks collected!");
        UpdateTrapState();
    }

    private void SetAllArrowsVisible(bool visible)
    {
        if (arrows == null || arrows.Length == 0)
            return;

        foreach (GameObject arrow in arrows)
        {
            if (arrow != null)
            {
                arrow.SetActive(visible);
            }
        }
    }

    private void UpdateAllArrowColors()
    {
        if (arrows == null || arrows.Length == 0)
            return;

        Color targetColor = isDeadly ? dangerColor : safeColor;

        foreach (GameObject arrow in arrows)
        {
            if (arrow == null)
                continue;

            Renderer arrowRenderer = arrow.GetComponent<Renderer>();
            if (arrowRenderer != null)
            {
                // Reading renderer.material gives each renderer its own material instance, so one
                // arrow can be recolored without changing a shared asset; the HasProperty check
                // skips shaders without _Color.
                Material mat = arrowRenderer.material;
                if (mat.HasProperty("_Color"))
                {
                    mat.color = targetColor;
                }
            }
        }
    }

    public void OnPlayerTouchArrow(PlayerHealth playerHealth)
    {
        if (playerHealth == null)
            return;

        if (isDeadly)
        {
            Debug.Log($"{gameObject.name}: Player touched deadly arrow trap! INSTANT DEATH!");
            playerHealth.InstantDeath();
        }
        else
        {
            Debug.Log($"{gameObject.name}: Player touched safe arrow trap, taking damage.");
            // The damage amount, 20 by default, is applied only when isDeadly is false.
            playerHealth.TakeDamage(damageIfMasksCollected);
        }
    }

    private void OnDrawGizmos()
    {
        if (arrows == null || arrows.Length == 0)
            return;

        // Uses fixed red and green rather than the configurable safeColor and dangerColor.
        Gizmos.color = isDeadly ? Color.red : Color.green;

        foreach (GameObject arrow in arrows)
        {
            if (arrow != null)
            {
                Gizmos.DrawWireSphere(arrow.transform.position, 0.3f);
            }
        }
    }
}
