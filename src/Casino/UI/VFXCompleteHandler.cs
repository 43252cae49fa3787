namespace Wellezo.Casino.UI
{
    /// <summary>
    /// Told when a requested effect ends: true when it played out, false when it was cut short.
    /// </summary>
    public delegate void VFXCompleteHandler(bool completed);
}
