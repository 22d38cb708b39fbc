/// <summary>
/// Mask thresholds for difficulty: wearing Nightmare or a later mask makes enemies audible.
/// </summary>
public static class DifficultyMask
{
    // The last mask in MaskType
    public const MaskType Nightmare = MaskType.Ghost;
}
