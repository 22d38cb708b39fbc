using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Enemy health system that integrates with EnemyAI's health and Die methods.
/// This simply forwards damage to EnemyAI which handles all death/health logic.
/// </summary>
public class EnemyHealth : MonoBehaviour
{
    [Header("Health Settings")]
    [SerializeField] private int maxHealth = 3;
    [SerializeField] private bool requireWarMask = false; // Disabled by default
    
    [Header("UI References")]
    [SerializeField] private Slider healthSlider;
    [SerializeField] private Canvas healthCanvas;

    private int currentHealth;
    private EnemyAI enemyAI;

    private void Awake()
    {
        currentHealth = maxHealth;
        enemyAI = GetComponent<EnemyAI>();
        
        if (healthSlider != null)
        {
            // The slider range follows maxHealth, so the value always equals currentHealth and no
            // scaling is needed.
            healthSlider.maxValue = maxHealth;
            healthSlider.value = currentHealth;
        }

        // Render health bar in world space
        if (healthCanvas != null)
        {
            healthCanvas.renderMode = RenderMode.WorldSpace;
        }
    }

    /// <summary>
    /// Called by player attack - requires War Mask if enabled
    /// </summary>
    public void TakeDamage(int amount)
    {
        // Check if War Mask is required
        if (requireWarMask)
        {
            // Check if MaskManager exists and War Mask is equipped
            if (MaskManager.Instance != null && MaskManager.Instance.CurrentMask != MaskType.War)
            {
                Debug.LogWarning($"<color=red>Enemy is IMMUNE! Need War Mask equipped. Current mask: {MaskManager.Instance.CurrentMask}</color>");
                return; // Block damage without War Mask
            }
        }
        else
        {
            Debug.Log("<color=yellow>War Mask not required - damage allowed</color>");
        }
        
        // Health is not clamped, so it can drop below zero. Die runs on every hit that lands at or
        // below zero, including hits after death.
        currentHealth -= amount;
        Debug.Log($"<color=green>✓ Enemy took {amount} damage! HP: {currentHealth}/{maxHealth}</color>");
        
        UpdateHealthUI();
        
        // Trigger enemy's OnTakeDamage method
        if (enemyAI != null)
        {
            // EnemyAI is notified before the death check, so it also receives the killing hit.
            enemyAI.OnTakeDamage();
        }
        
        if (currentHealth <= 0)
        {
            Die();
        }
    }

    private void UpdateHealthUI()
    {
        if (healthSlider != null)
        {
            healthSlider.value = currentHealth;
            
            // Color changes based on health
            float healthPercent = (float)currentHealth / maxHealth;
            if (healthSlider.fillRect != null)
            {
                Image fillImage = healthSlider.fillRect.GetComponent<Image>();
                if (fillImage != null)
                {
                    if (healthPercent > 0.6f)
                        fillImage.color = Color.green;
                    else if (healthPercent > 0.3f)
                        fillImage.color = Color.yellow;
                    else
                        fillImage.color = Color.red;
                }
            }
        }
    }

    private void Die()
    {
        Debug.Log("Enemy defeated - calling Die() on EnemyAI");
        
        // Hide health UI
        if (healthCanvas != null)
        {
            healthCanvas.gameObject.SetActive(false);
        }
        
        // Call EnemyAI's Die method
        if (enemyAI != null)
        {
            enemyAI.Die();
        }
    }

    // Public method to get health percentage (for other scripts)
    public float GetHealthPercentage()
    {
        return (float)currentHealth / maxHealth;
    }
}
