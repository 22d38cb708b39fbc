/*
 * Damages a Player-tagged object that stays inside this object's trigger, at most once per
 * damageCooldown seconds. The collider is switched off whenever the current mask is Ghost. Mask
 * changes arrive through an event subscribed while the component is enabled, and Start applies the
 * mask that is current at startup.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class HazardDamage : MonoBehaviour
{
    [SerializeField] private int damage = 1;
    [SerializeField] private float damageCooldown = 1f;

    private float lastDamageTime;
    private Collider hazardCollider;

    private void Awake()
    {
        hazardCollider = GetComponent<Collider>();
        // The collider is forced to be a trigger so that OnTriggerStay receives contact every
        // physics step.
        hazardCollider.isTrigger = true;
    }

    private void OnEnable()
    {
        MaskManager.OnMaskChanged += OnMaskChanged;
    }

    private void OnDisable()
    {
        MaskManager.OnMaskChanged -= OnMaskChanged;
    }

    private void Start()
    {
        // Applies the mask that is already current, because the subscribed handler only hears
        // about changes made after it is enabled.
        OnMaskChanged(MaskManager.Instance.CurrentMask);
    }

    private void OnMaskChanged(MaskType currentMask)
    {
        // Disable damage collider when ghost mask is equipped
        hazardCollider.enabled = currentMask != MaskType.Ghost;
    }

    private void OnTriggerStay(Collider other)
    {
        if (!other.CompareTag("Player"))
        {
            return;
        }

        // There is one timer for the whole hazard. With damageCooldown 1 and a hit at 10.0,
        // nothing is dealt until Time.time reaches 11.0.
        if (Time.time < lastDamageTime + damageCooldown)
        {
            return;
        }

        // The cooldown starts before PlayerHealth is looked up, so a Player-tagged collider
        // without that component still uses up the cooldown.
        lastDamageTime = Time.time;
        Debug.Log("Player damaged by hazard");

        PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
        if (playerHealth != null)
        {
            playerHealth.TakeDamage(damage);
        }
    }
}
