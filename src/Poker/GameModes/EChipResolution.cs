namespace Wellezo.Poker.GameModes
{
    /// <summary>
    /// Size of the chip pictures the client asks for (lever feature.UnifiedClient.ChipResolution,
    /// sent with sale item requests): standard or high definition.
    /// </summary>
    public enum EChipResolution
    {
        SD = 0,
        HD = 1
    }
}
