using UnityEngine;

/// <summary>
/// Simple trigger component for arrows.
/// Triggers player death detection when touched.
/// </summary>
public class ArrowTrigger : MonoBehaviour
{
    private ArrowTrapController trapController;
    private ArrowTrap trapManager;

    /// <summary>
    /// Set by ArrowTrapController
    /// </summary>
    public void SetTrapController(ArrowTrapController controller)
    {
        trapController = controller;
    }

    /// <summary>
    /// Set by ArrowTrap
    /// </summary>
    public void SetTrapManager(ArrowTrap manager)
    {
        trapManager = manager;
    }

    /// <summary>
    /// The player object must carry the "Player" tag or nothing happens.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // If managed by ArrowTrapController
            if (trapController != null)
            {
                trapController.OnPlayerTouchArrow(other.gameObject);
            }
            // If managed by ArrowTrap
            else if (trapManager != null)
            {
                // For ArrowTrap, this component fetches PlayerHealth and only forwards when it
                // exists; the controller path does its own lookup.
                PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
                if (playerHealth != null)
                {
                    trapManager.OnPlayerTouchArrow(playerHealth);
                }
            }
        }
    }
}
