/*
 * Gives the player a timed, limited-use invisible state that enemies can query, toggled with one
 * key once unlocked. UnlockAbility runs either from Start, when the MaskCollectionManager reports
 * at least three collected masks, or from another caller. A key press in Update starts
 * invisibility (spending a use, hiding objectsToHide and starting the InvisibilityTimer coroutine)
 * or ends it early; both endings go through DeactivateInvisibility, which restores the objects and
 * starts a cooldown that Update counts down. While invisible, the coroutine heals the player in
 * whole points up to a cap.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Invisible Mask ability - Makes player invisible to enemies for limited time.
/// Player can hide walls/locks without being detected.
/// </summary>
public class InvisibleMaskAbility : MonoBehaviour
{
    [Header("Ability Settings")]
    [SerializeField] private KeyCode activationKey = KeyCode.B;
    /// <summary>
    /// maxUses is a total budget, not per cooldown: each activation spends one and only ResetUses
    /// refills it.
    /// </summary>
    [SerializeField] private int maxUses = 3;
    [SerializeField] private float invisibleDuration = 10f;
    [SerializeField] private float cooldownDuration = 15f;
    
    [Header("Objects to Hide")]
    [Tooltip("GameObjects to set inactive when ability is active")]
    [SerializeField] private GameObject[] objectsToHide;
    
    [Header("UI Elements")]
    [SerializeField] private TextMeshProUGUI usesText;
    [SerializeField] private Slider cooldownSlider;
    [SerializeField] private GameObject cooldownPanel;
    
    [Header("Health Regeneration")]
    [SerializeField] private bool enableHealthRegen = true;
    [SerializeField] private float healthRegenPerSecond = 5f;
    /// <summary>
    /// Cap on health restored during one invisibility period; the coroutine starts its tally at
    /// zero on each activation.
    /// </summary>
    [SerializeField] private float maxHealthToRegen = 50f;
    
    private int remainingUses;
    private bool isInvisible = false;
    private bool isOnCooldown = false;
    /// <summary>
    /// Stays false until UnlockAbility; nothing in this class sets it back to false.
    /// </summary>
    private bool isUnlocked = false; // Track if ability is unlocked
    private float cooldownTimer = 0f;
    /// <summary>
    /// Handle of the running InvisibilityTimer, kept so an early deactivation can stop it.
    /// </summary>
    private Coroutine invisibleCoroutine;
    private MaskCollectionManager maskManager;
    private PlayerHealth playerHealth;

    private void Start()
    {
        remainingUses = maxUses;
        UpdateUsesUI();
        
        // Find mask manager to check if ability is unlocked
        maskManager = FindFirstObjectByType<MaskCollectionManager>();
        
        // Find PlayerHealth for regeneration
        playerHealth = GetComponent<PlayerHealth>();
        // Looks on this GameObject first, then falls back to the first PlayerHealth anywhere in
        // the scene.
        if (playerHealth == null)
            playerHealth = FindFirstObjectByType<PlayerHealth>();
            
        if (playerHealth == null)
            Debug.LogWarning("InvisibleMaskAbility: PlayerHealth not found! Health regen will not work.");
        
        // Check if all masks are collected to unlock ability
        if (maskManager != null && maskManager.GetCollectedCount() >= 3)
        {
            // The count is checked only once here; masks collected later need UnlockAbility called
            // from elsewhere.
            UnlockAbility();
        }
        
        // Setup UI
        if (cooldownSlider != null)
        {
            // The slider is measured in seconds, filling from 0 to cooldownDuration as the
            // cooldown elapses.
            cooldownSlider.maxValue = cooldownDuration;
            cooldownSlider.value = 0f;
            cooldownSlider.gameObject.SetActive(false);
        }
        
        if (cooldownPanel != null)
            cooldownPanel.SetActive(false);
        
        // Make sure objects are visible at start
        SetObjectsVisibility(true);
    }

    private void Update()
    {
        // Check for activation key
        if (Input.GetKeyDown(activationKey))
        {
            // Branch order matters: a locked ability ignores the key, and an active invisibility
            // is ended before any use or cooldown check.
            if (!isUnlocked)
            {
                Debug.Log("<color=red>🔒 Invisible Mask LOCKED! Collect all 3 masks to unlock!</color>");
                return;
            }
            else if (isInvisible)
            {
                // Allow manual deactivation
                DeactivateInvisibility();
            }
            else if (!isOnCooldown && remainingUses > 0)
            {
                // Needs both an idle cooldown and a remaining use; with zero uses the next branch
                // reports that even while a cooldown is also running.
                ActivateInvisibility();
            }
            else if (remainingUses <= 0)
            {
                Debug.Log("<color=red>❌ No uses remaining!</color>");
            }
            else if (isOnCooldown)
            {
                Debug.Log($"<color=yellow>⏳ Cooldown: {cooldownTimer:F1}s remaining</color>");
            }
        }

        // Update cooldown
        if (isOnCooldown)
        {
            // Counts down from cooldownDuration while the slider shows time elapsed, e.g. with 15
            // s duration and 10 s left the slider reads 5.
            cooldownTimer -= Time.deltaTime;
            if (cooldownSlider != null)
                cooldownSlider.value = cooldownDuration - cooldownTimer;
            
            if (cooldownTimer <= 0f)
            {
                EndCooldown();
            }
        }
    }

    private void ActivateInvisibility()
    {
        isInvisible = true;
        // The use is spent on activation, so ending invisibility early does not refund it.
        remainingUses--;
        
        Debug.Log("<color=cyan>═══════════════════════════════════════</color>");
        Debug.Log("<color=cyan>👻 INVISIBLE MASK ACTIVATED!</color>");
        Debug.Log($"<color=cyan>Duration: {invisibleDuration}s</color>");
        Debug.Log($"<color=cyan>Uses Remaining: {remainingUses}/{maxUses}</color>");
        Debug.Log("<color=cyan>🔮 Enemies cannot see you!</color>");
        Debug.Log("<color=cyan>═══════════════════════════════════════</color>");
        
        // Hide objects
        SetObjectsVisibility(false);
        
        UpdateUsesUI();
        
        // Start invisibility timer
        if (invisibleCoroutine != null)
            StopCoroutine(invisibleCoroutine);
        // Stopping any previous timer first keeps a single coroutine driving this invisibility
        // period.
        invisibleCoroutine = StartCoroutine(InvisibilityTimer());
    }

    private void DeactivateInvisibility()
    {
        // Guard so the key press and the coroutine's end cannot both start a cooldown for the same
        // activation.
        if (!isInvisible) return;
        
        isInvisible = false;
        
        Debug.Log("<color=yellow>👁️ Invisibility deactivated</color>");
        Debug.Log("<color=yellow>⚠️ Enemies can see you again!</color>");
        
        // Stop timer
        if (invisibleCoroutine != null)
        {
            StopCoroutine(invisibleCoroutine);
            invisibleCoroutine = null;
        }
        
        // Show objects
        SetObjectsVisibility(true);
        
        // Start cooldown
        StartCooldown();
    }

    private System.Collections.IEnumerator InvisibilityTimer()
    {
        // pendingHeal holds the fractional healing not yet applied, since Heal takes whole points.
        float elapsed = 0f;
        float totalHealthRestored = 0f;
        float pendingHeal = 0f;
        
        while (elapsed < invisibleDuration)
        {
            elapsed += Time.deltaTime;
            
            // Health regeneration during invisibility
            if (enableHealthRegen && playerHealth != null && totalHealthRestored < maxHealthToRegen)
            {
                float healAmount = healthRegenPerSecond * Time.deltaTime;
                
                // Don't exceed max regen
                if (totalHealthRestored + healAmount > maxHealthToRegen)
                {
                    // Trims the last frame's share so the tally lands exactly on maxHealthToRegen.
                    healAmount = maxHealthToRegen - totalHealthRestored;
                }
                
                if (healAmount > 0)
                {
                    // Accumulate fractional healing and apply whole points
                    pendingHeal += healAmount;
                    // Example: 5 per second at 60 frames per second adds about 0.083 per frame, so
                    // one point is applied roughly every 12 frames; over 10 s that totals 50,
                    // meeting a cap of 50.
                    int wholeHeal = Mathf.FloorToInt(pendingHeal);
                    if (wholeHeal > 0)
                    {
                        playerHealth.Heal(wholeHeal);
                        pendingHeal -= wholeHeal;
                    }
                    // The tally counts fractional healing, including any remainder under one point
                    // left in pendingHeal and not applied when the coroutine ends.
                    totalHealthRestored += healAmount;
                }
            }
            
            // Show warning at 3 seconds remaining
            if (invisibleDuration - elapsed <= 3f && 
                Mathf.FloorToInt(invisibleDuration - elapsed) != Mathf.FloorToInt(invisibleDuration - elapsed + Time.deltaTime))
            {
                // Logs only on frames where remaining time crosses a whole second within the last
                // three: adding deltaTime back gives the previous frame's remaining time, so 2.01
                // falling to 1.99 changes the floor from 2 to 1 and prints "2s remaining".
                Debug.Log($"<color=yellow>⏰ {Mathf.CeilToInt(invisibleDuration - elapsed)}s remaining!</color>");
            }
            
            yield return null;
        }
        
        if (totalHealthRestored > 0)
        {
            Debug.Log($"<color=green>💚 Restored {totalHealthRestored:F1} health during invisibility</color>");
        }
        
        Debug.Log("<color=yellow>⏱️ Invisibility duration ended</color>");
        // Natural expiry takes the same path as manual deactivation, so it also restores objects
        // and starts the cooldown.
        DeactivateInvisibility();
    }
    
    private void StartCooldown()
    {
        isOnCooldown = true;
        // Cooldown begins only when invisibility ends, so the time from activation to reuse is the
        // invisible time plus cooldownDuration.
        cooldownTimer = cooldownDuration;
        
        Debug.Log($"<color=magenta>⏳ Cooldown started: {cooldownDuration}s</color>");
        
        if (cooldownSlider != null)
        {
            cooldownSlider.gameObject.SetActive(true);
            cooldownSlider.value = 0f;
        }
        
        if (cooldownPanel != null)
            cooldownPanel.SetActive(true);
    }
    
    private void EndCooldown()
    {
        isOnCooldown = false;
        // Resets the timer to zero, since the last frame may have taken it below.
        cooldownTimer = 0f;
        
        Debug.Log("<color=green>✓ Cooldown complete! Ready to use.</color>");
        
        if (cooldownSlider != null)
            cooldownSlider.gameObject.SetActive(false);
        
        if (cooldownPanel != null)
            cooldownPanel.SetActive(false);
    }
    
    /// <summary>
    /// Set visibility of all objects
    /// </summary>
    private void SetObjectsVisibility(bool visible)
    {
        foreach (GameObject obj in objectsToHide)
        {
            if (obj != null)
            {
                // Hiding means deactivating the objects; Start passes true so they all begin
                // active.
                obj.SetActive(visible);
            }
        }
        
        if (visible)
        {
            Debug.Log($"<color=green>✓ {objectsToHide.Length} objects visible</color>");
        }
        else
        {
            Debug.Log($"<color=cyan>👻 {objectsToHide.Length} objects hidden</color>");
        }
    }

    private void UpdateUsesUI()
    {
        if (usesText != null)
        {
            // Shows only the count; the colour is red at 0, yellow at 1 and white otherwise.
            usesText.text = $"{remainingUses}";
            
            // Visual feedback
            if (remainingUses == 0)
                usesText.color = Color.red;
            else if (remainingUses == 1)
                usesText.color = Color.yellow;
            else
                usesText.color = Color.white;
        }
    }

    /// <summary>
    /// Reset uses (for testing or level completion rewards)
    /// </summary>
    public void ResetUses()
    {
        // Restores the count only; an active invisibility or running cooldown is left as it is.
        remainingUses = maxUses;
        UpdateUsesUI();
        
        Debug.Log($"<color=green>♻️ Invisible Mask uses reset to {maxUses}</color>");
    }

    /// <summary>
    /// Unlock the ability (called when all 3 masks are collected)
    /// </summary>
    public void UnlockAbility()
    {
        // Sets the flag only, so repeated calls just repeat the log.
        isUnlocked = true;
        Debug.Log("<color=cyan>═══════════════════════════════════════</color>");
        Debug.Log("<color=cyan>🔓 INVISIBLE MASK UNLOCKED!</color>");
        Debug.Log($"<color=cyan>Press '{activationKey}' to become invisible!</color>");
        Debug.Log($"<color=cyan>Uses: {maxUses} | Duration: {invisibleDuration}s | Cooldown: {cooldownDuration}s</color>");
        Debug.Log("<color=cyan>═══════════════════════════════════════</color>");
    }

    /// <summary>
    /// Get remaining uses
    /// </summary>
    public int GetRemainingUses()
    {
        return remainingUses;
    }

    /// <summary>
    /// Check if player is invisible (for enemy detection)
    /// </summary>
    public bool IsInvisible()
    {
        return isInvisible;
    }

    /// <summary>
    /// Check if ability is on cooldown
    /// </summary>
    public bool IsOnCooldown()
    {
        return isOnCooldown;
    }
    
    /// <summary>
    /// Check if ability is unlocked
    /// </summary>
    public bool IsUnlocked()
    {
        return isUnlocked;
    }

    /// <summary>
    /// Get cooldown progress (0 = cooldown just started, 1 = ready)
    /// </summary>
    public float GetCooldownProgress()
    {
        if (!isOnCooldown) return 1f;
        // Fraction of the cooldown elapsed, e.g. 15 s duration with 6 s left gives 0.6.
        return (cooldownDuration - cooldownTimer) / cooldownDuration;
    }

    /// <summary>
    /// Public static method for enemies to check if player is invisible
    /// </summary>
    public static bool IsPlayerInvisible()
    {
        // Searches the scene on every call and returns false when no instance exists.
        InvisibleMaskAbility ability = FindFirstObjectByType<InvisibleMaskAbility>();
        return ability != null && ability.IsInvisible();
    }
}
