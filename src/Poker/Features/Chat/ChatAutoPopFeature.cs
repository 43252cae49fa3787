/*
 * Decides whether chat may pop open by itself: a lever read on every call must allow it, and it
 * must not have happened yet on this feature instance.
 */
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;

namespace Wellezo.Poker.Features.Chat
{
    [CasinoFeature("ChatAutoPopFeature")]
    public class ChatAutoPopFeature : InstantFeature
    {
        public const string Name = "ChatAutoPopFeature";

        private const string LeverName = "feature.UnifiedClient.ShouldAutoPopChat";

        private bool wasAutoPopped;

        public override bool ShouldDestroyOnRefresh(FeatureRefreshReason reason)
        {
            // Returns false for every refresh reason, so the feature asks never to be destroyed on
            // refresh, and its wasAutoPopped flag lives on that instance.
            return false;
        }

        public bool IsAutoPopAllowed()
        {
            bool isChatAutoPopAllowed = CasinoApp.instance.levers.Get<bool>(LeverName, false);
            return !wasAutoPopped && isChatAutoPopAllowed;
        }

        public void SetChatWasAutoPoppedFlag()
        {
            wasAutoPopped = true;
        }
    }
}
