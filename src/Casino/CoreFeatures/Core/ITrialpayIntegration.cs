namespace Wellezo.Casino.CoreFeatures.Core
{
    /// <summary>
    /// The TrialPay offer wall: the player's session id, the vendor currencies (each with its
    /// vendor identification code, "vic") and opening the wall for one of them.
    /// </summary>
    public interface ITrialpayIntegration
    {
        void setSid(string sid);

        void registerVic(string touchpointName, string vic);

        void openOfferwallForTouchpoint(string touchpointName);
    }
}
