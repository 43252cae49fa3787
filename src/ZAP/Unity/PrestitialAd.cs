namespace Wellezo.ZAP.Unity
{
    /// <summary>
    /// A full-screen ad shown before the game's first screen.
    /// </summary>
    public class PrestitialAd : FullScreenAd
    {
        public PrestitialAd(string slotName) : base(slotName)
        {
        }
    }
}
