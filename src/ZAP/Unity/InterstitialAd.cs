namespace Wellezo.ZAP.Unity
{
    /// <summary>
    /// A full-screen ad shown between two screens of the game.
    /// </summary>
    public class InterstitialAd : FullScreenAd
    {
        public InterstitialAd(string slotName) : base(slotName)
        {
        }
    }
}
