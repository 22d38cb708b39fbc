/// <summary>
/// The masks the player can wear, in switching order. Truth comes first: it is the default value
/// MaskManager starts on and the mask that is always unlocked.
/// </summary>
public enum MaskType
{
    Truth,
    War,
    Ghost
}
