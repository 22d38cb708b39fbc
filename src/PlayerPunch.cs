/*
 * Casts a sphere forward from chest height and damages the first collider hit that has
 * EnemyHealth, but only once the cooldown has passed and MaskManager reports the War mask.
 */
using UnityEngine;

public class PlayerPunch : MonoBehaviour
{
    [SerializeField] float range = 1.5f;
    [SerializeField] float radius = 0.5f;
    [SerializeField] int damage = 1;
    [SerializeField] float cooldown = 0.7f;

    private float lastPunchTime;

    public void Punch()
    {
        if (Time.time < lastPunchTime + cooldown) return;

        // Restrict punching to War Mask
        if (MaskManager.Instance.CurrentMask != MaskType.War)
        {
            Debug.Log("Punch blocked — not War Mask");
            return;
        }

        // Stamped only after the mask check, so a blocked punch does not restart the cooldown.
        lastPunchTime = Time.time;

        Vector3 origin = transform.position + Vector3.up * 1.2f;
        Vector3 direction = transform.forward;

        // Only the nearest hit is checked, so an obstacle in front shields any enemy behind it.
        if (Physics.SphereCast(origin, radius, direction, out RaycastHit hit, range))
        {
            EnemyHealth enemy = hit.collider.GetComponent<EnemyHealth>();
            if (enemy != null)
            {
                enemy.TakeDamage(damage);
            }
        }
    }
}
