using UnityEngine;

/// <summary>
/// WAR Mask - unlocked by the first collected mask. Unlocks MaskType.War in MaskManager, so the
/// player can switch to it, and while it is worn PlayerPunch and EnemyHealth let damage through.
/// </summary>
public class WarMaskAbility : MonoBehaviour
{
    private bool isUnlocked = false;

    /// <summary>
    /// Unlock the ability (called when the 1st mask is collected)
    /// </summary>
    public void UnlockAbility()
    {
        isUnlocked = true;
        Debug.Log("<color=cyan>═══════════════════════════════════════</color>");
        Debug.Log("<color=cyan>🔓 WAR MASK UNLOCKED!</color>");
        Debug.Log("<color=cyan>Switch to the War Mask to punch enemies!</color>");
        Debug.Log("<color=cyan>═══════════════════════════════════════</color>");

        if (MaskManager.Instance != null)
        {
            MaskManager.Instance.UnlockMask(MaskType.War);
        }
        else
        {
            Debug.LogWarning("<color=red>✗ MaskManager not found! War Mask cannot be worn.</color>");
        }
    }

    /// <summary>
    /// Check if ability is unlocked
    /// </summary>
    public bool IsUnlocked()
    {
        return isUnlocked;
    }
}
