/*
 * Builds the Zade_ValidateGrant request. It carries five W2E values: impression id, reward claim,
 * claim signature, provider payload and payload signature. Each goes under its own parameter key
 * after all five are logged on the ZadeAdManagerChannel.
 */
using Wellezo.Casino;
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Zade
{
    public class ZadeGrantValidationRequest : AjaxRequest
    {
        public ZadeGrantValidationRequest(string w2eImpressionId, string w2eRewardClaim, string w2eRewardClaimSignature, 
            string w2eProviderPayload, string w2eProviderPayloadSignature) : base("Zade_ValidateGrant")
        {
            Log.instance.Channel ("ZadeAdManagerChannel", "Sending ZadeGrantValidationRequest with params. ImpressionId={0}, RewardClaim={1}, RewardClaimSignature={2}, ProviderPayload={3}, ProviderPayloadSignature={4}", w2eImpressionId,w2eRewardClaim,w2eRewardClaimSignature,w2eProviderPayload,w2eProviderPayloadSignature);
            // Values are added as they were passed in, with no null or empty check in this
            // constructor.
            AddParameter (W2eImpressionId, w2eImpressionId);
            AddParameter (W2eRewardClaimKey, w2eRewardClaim);
            AddParameter (W2eRewardClaimSignatureKey, w2eRewardClaimSignature);
            AddParameter (W2eProviderPayloadKey, w2eProviderPayload);
            AddParameter (W2eProviderPayloadSignatureKey, w2eProviderPayloadSignature);
        }
        /// <summary>
        /// Only the impression id key is public, so other code can read that parameter by the same
        /// name.
        /// </summary>
        public const string W2eImpressionId = "w2eImpressionId";
        private const string W2eRewardClaimKey = "w2eRewardClaim";
        private const string W2eRewardClaimSignatureKey = "w2eRewardClaimSignature";
        private const string W2eProviderPayloadKey = "w2eProviderPayload";
        private const string W2eProviderPayloadSignatureKey = "w2eProviderPayloadSignature";
    }
}
