using System;
using Wellezo.Casino;

namespace Wellezo.ZAP.Unity
{
    /// <summary>
    /// A reward a watched ad earned. It carries the ad server's signed claim, which the game
    /// server validates before granting; the game reports back once it was granted.
    /// </summary>
    public class Credit : IDisposable
    {
        /// <summary>
        /// Raised when a rewarded ad hands out a credit.
        /// </summary>
        public static event Action<Credit> CreditAvailable;

        public Credit(string impressionId, string rewardClaim, string rewardClaimSignature, string providerPayload, string providerPayloadSignature)
        {
            ImpressionId = impressionId;
            RewardClaim = rewardClaim;
            RewardClaimSignature = rewardClaimSignature;
            ProviderPayload = providerPayload;
            ProviderPayloadSignature = providerPayloadSignature;
        }

        public string ImpressionId { get; private set; }

        public string RewardClaim { get; private set; }

        public string RewardClaimSignature { get; private set; }

        public string ProviderPayload { get; private set; }

        public string ProviderPayloadSignature { get; private set; }

        private bool isDisposed;

        public void NotifyGranted()
        {
            if (isDisposed)
            {
                Singleton<Log>.instance.Warning("Credit.NotifyGranted called on a disposed credit, impressionId={0}", ImpressionId);
                return;
            }

            Singleton<Log>.instance.Channel(AdsRunner.Channel, "Credit granted, impressionId={0}", ImpressionId);
        }

        public void Dispose()
        {
            isDisposed = true;
        }

        internal static void RaiseCreditAvailable(Credit credit)
        {
            if (CreditAvailable != null)
            {
                CreditAvailable(credit);
            }
        }
    }
}
