using UnityEngine;

/// <summary>
/// Simple mask visibility: object only shows when the selected mask matches.
/// No logic, no abilities — just visibility.
/// </summary>
public class MaskReactiveObject : MonoBehaviour
{
    [SerializeField] private MaskType visibleInMask;
    [SerializeField] private GameObject visual;

    void OnEnable()
    {
        MaskManager.OnMaskChanged += OnMaskChanged;
    }

    void OnDisable()
    {
        MaskManager.OnMaskChanged -= OnMaskChanged;
    }

    /// <summary>
    /// Start syncs state because an object enabled after the last change would otherwise keep its
    /// editor visibility until the next switch.
    /// </summary>
    void Start()
    {
        // Sync initial state
        MaskType current = FindFirstObjectByType<MaskManager>().CurrentMask;
        OnMaskChanged(current);
    }

    void OnMaskChanged(MaskType currentMask)
    {
        visual.SetActive(currentMask == visibleInMask);
    }
}
