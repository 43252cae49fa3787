using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Features.Ftue
{
    /// <summary>
    /// Records that the player finished one of the game's guided introductions (named by the
    /// flow that ran it). Each one is sent to the server once: the player's device remembers the
    /// ones already sent.
    /// </summary>
    [CasinoFeature(Name)]
    public class FtueStatusFeature : InstantFeature
    {
        public const string Name = "feature.UnifiedClient.FtueStatusFeature";
        public const string CompletePrefix = "ftue.complete.";

        public bool IsFtueComplete(string ftueKey)
        {
            return LocalStorage.IsInstanceValid() && LocalStorage.instance.GetBoolForUser(CompletePrefix + ftueKey, false);
        }

        public void MarkFtueComplete(string ftueKey)
        {
            if (string.IsNullOrEmpty(ftueKey) || IsFtueComplete(ftueKey))
            {
                return;
            }

            if (LocalStorage.IsInstanceValid())
            {
                LocalStorage.instance.SetBoolForUser(CompletePrefix + ftueKey, true);
                LocalStorage.instance.Save();
            }

            new MarkFtueCompleteRequest(ftueKey).Send();
        }

        private class MarkFtueCompleteRequest : AjaxRequest
        {
            public MarkFtueCompleteRequest(string ftueKey) : base("Ftue_MarkFtueComplete")
            {
                AddParameter("ftueKey", ftueKey);
            }
        }
    }
}
