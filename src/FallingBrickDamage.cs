using UnityEngine;

/// <summary>
/// Gives falling bricks a damage component
/// </summary>
public class FallingBrickDamage : MonoBehaviour
{
    private int damageAmount;
    private bool instantKill;
    private bool hasHitPlayer = false;
    private Rigidbody rb;

    /// <summary>
    /// Setup damage on the falling brick
    /// </summary>
    public void Setup(int damage, bool instaKill)
    {
        damageAmount = damage;
        instantKill = instaKill;
        rb = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// hasHitPlayer blocks repeat hits from one contact, and the scheduled reset re-arms the brick
    /// after a second.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (hasHitPlayer) return;

        // Only a brick still falling hurts: one lying on the floor is harmless to walk into.
        if (collision.gameObject.CompareTag("Player") && (rb == null || rb.linearVelocity.y < -1f))
        {
            hasHitPlayer = true;

            PlayerHealth playerHealth = collision.gameObject.GetComponent<PlayerHealth>();
            if (playerHealth != null)
            {
                // Calculate damage multiplier based on fall speed
                float fallSpeed = rb != null ? rb.linearVelocity.magnitude : 0f;
                // Speed over 10 is clamped to 0.5..2 as a multiplier: damage 20 at speed 5 gives
                // 10, at speed 30 gives 40. Without a Rigidbody the factor is 0.5.
                int finalDamage = Mathf.RoundToInt(damageAmount * Mathf.Clamp(fallSpeed / 10f, 0.5f, 2f));
                
                if (instantKill)
                {
                    // Instant death
                    Debug.Log($"{gameObject.name}: Brick instant kill!");
                    playerHealth.InstantDeath();
                }
                else
                {
                    // Fixed damage amount (scaled slightly by fall speed)
                    Debug.Log($"{gameObject.name}: Brick hit player for {finalDamage} damage!");
                    playerHealth.TakeDamage(finalDamage);
                }
            }
        }

        // Reset hit flag after a moment
        Invoke("ResetHitFlag", 1f);
    }

    private void ResetHitFlag()
    {
        hasHitPlayer = false;
    }
}
