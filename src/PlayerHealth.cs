using UnityEngine;

/// <summary>
/// Owns the player's hit points, and the death sequence that disables movement, starts the death
/// camera and schedules the restart screen.
/// </summary>
public class PlayerHealth : MonoBehaviour
{
    [Header("Health Settings")]
    [SerializeField] int maxHealth = 100;
    [SerializeField] int currentHealth;

    [Header("Damage Feedback")]
    [SerializeField] float damageCooldown = 0.5f; // prevent rapid damage spam
    float lastDamageTime;

    [Header("Death Settings")]
    [SerializeField] float deathAnimationDuration = 2f; // Time to wait for death animation before showing restart

    // Animation component
    Animator animator;
    /// <summary>
    /// The hashes are only set when an Animator exists, and every use is guarded by the same null
    /// check.
    /// </summary>
    int animIDHit;
    int animIDDeath;
    int animIDIsDead;

    // Death event
    public event System.Action OnDeath;

    bool isDead = false;

    void Awake()
    {
        // Health always starts full, whatever value the inspector shows for currentHealth.
        currentHealth = maxHealth;
        
        // Get Animator component
        animator = GetComponentInChildren<Animator>();
        if (animator != null)
        {
            animIDHit = Animator.StringToHash("Hit");
            animIDDeath = Animator.StringToHash("Death");
            animIDIsDead = Animator.StringToHash("IsDead");
        }
    }

    /// <summary>
    /// The UI refresh waits for Start so that CanvasManager.Instance has had its own Awake.
    /// </summary>
    void Start()
    {
        // Update health UI at start
        UpdateHealthUI();
    }

    void UpdateHealthUI()
    {
        if (CanvasManager.Instance != null)
        {
            CanvasManager.Instance.UpdateHealthUI(GetHealthPercentage());
        }
    }

    /// <summary>
    /// A hit inside damageCooldown seconds of the last one that landed is dropped whole, not
    /// queued. With 0.5, hits at 0.0, 0.3 and 0.6 apply the first and third.
    /// </summary>
    public void TakeDamage(int amount)
    {
        // Don't take damage if already dead
        if (isDead)
        {
            return;
        }

        // Prevent spam damage - check cooldown
        if (Time.time - lastDamageTime < damageCooldown)
        {
            return;
        }

        lastDamageTime = Time.time;

        currentHealth -= amount;
        // Health clamps at zero, so a hit bigger than the remaining health still ends at 0/max.
        currentHealth = Mathf.Max(currentHealth, 0);

        Debug.Log($"Player HP: {currentHealth}/{maxHealth}");

        // Update health UI
        UpdateHealthUI();

        // Play hit reaction animation
        if (animator != null)
        {
            animator.SetTrigger(animIDHit);
        }

        // Die is reached once per life, because later calls return early on isDead.
        if (currentHealth <= 0)
        {
            Die();
        }
    }
    
    /// <summary>
    /// Instant death
    /// </summary>
    public void InstantDeath()
    {
        // This path skips the damage cooldown and the hit animation.
        if (isDead)
        {
            return;
        }
        
        Debug.Log("Player instant death triggered!");
        currentHealth = 0;
        UpdateHealthUI();
        Die();
    }

    /// <summary>
    /// Healing still runs after death, and nothing here clears isDead.
    /// </summary>
    public void Heal(int amount)
    {
        currentHealth += amount;
        // Health clamps at maxHealth. A negative amount lowers health without ever calling Die.
        currentHealth = Mathf.Min(currentHealth, maxHealth);
        Debug.Log($"Player healed! HP: {currentHealth}/{maxHealth}");

        // Update health UI
        UpdateHealthUI();
    }

    /// <summary>
    /// isDead is set first, so a reentrant call from an OnDeath subscriber returns early.
    /// </summary>
    void Die()
    {
        // Prevent multiple death calls
        if (isDead)
        {
            return;
        }

        isDead = true;
        Debug.Log("Player died! Playing death animation...");

        // Stop all sounds on death
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.StopAllSounds();
        }
        else
        {
            Debug.LogWarning("<color=yellow>AudioManager not found - cannot stop sounds on death</color>");
        }

        // Trigger death event
        OnDeath?.Invoke();

        // Play death animation
        if (animator != null)
        {
            // IsDead stays true, so the animator can hold the death pose after the one-shot Death
            // trigger.
            animator.SetBool(animIDIsDead, true);
            animator.SetTrigger(animIDDeath);
            Debug.Log("Death animation triggered: IsDead=true, Death trigger set");
        }
        else
        {
            Debug.LogWarning("Animator not found! Death animation will not play.");
        }

        // DISABLE PLAYER MOVEMENT & CONTROLS
        ThirdPersonController controller = GetComponent<ThirdPersonController>();
        if (controller != null)
        {
            // Turning off the controller also stops its Update, so no more movement, attacks or
            // gravity.
            controller.enabled = false;
            Debug.Log("Player movement disabled");
        }

        // Trigger dramatic death camera effect
        ThirdPersonCamera cameraController = FindObjectOfType<ThirdPersonCamera>();
        if (cameraController != null)
        {
            cameraController.ActivateDeathCamera();
        }

        // Show restart screen after delay to allow death animation to play
        if (CanvasManager.Instance != null)
        {
            CanvasManager.Instance.ShowRestartScreenWithDelay(deathAnimationDuration);
        }
    }

    // Helper method to get health percentage
    public float GetHealthPercentage()
    {
        // If maxHealth is 0 this divides by zero and gives NaN.
        return (float)currentHealth / maxHealth;
    }

    // Helper method to get current health
    public int GetCurrentHealth()
    {
        return currentHealth;
    }

    // Helper method to get max health
    public int GetMaxHealth()
    {
        return maxHealth;
    }
}
