using UnityEngine;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Casino.Tracking.ZPerf
{
    /// <summary>
    /// Offers a watch-to-earn video after a lucky bonus: opens the watch-to-earn prompt, waiting
    /// for the player to choose to watch, and counts how long the prompt took to show for the flow
    /// that led to it (a lucky bonus or a mega lucky bonus).
    /// </summary>
    public static class W2ePopup
    {
        public const string PopupName = "WatchToEarnPrompt";

        public static void Spawn(ZTrackConst.Family family)
        {
            float requestedAt = Time.realtimeSinceStartup;
            PopupFactory.instance.CreatePopup(PopupName, popup =>
            {
                WatchToEarnPromptController prompt = popup == null ? null : popup.GetComponent<WatchToEarnPromptController>();
                if (prompt == null)
                {
                    Log.instance.Error("W2ePopup.Spawn could not open popup={0} for family={1}", PopupName, family);
                    return;
                }

                prompt.shouldPlayVideoOnLoad = false;
                prompt.canShowPopupFromAnyScreen = false;

                long loadMilliseconds = (long)((Time.realtimeSinceStartup - requestedAt) * 1000f);
                new ZTrackReport()
                    .Counter(ZTrackConst.Counter.flow)
                    .Kingdom(ZTrackConst.Kingdom.popup_dialog)
                    .Phylum("w2e_prompt")
                    .Family(family)
                    .Genus(ZTrackConst.Genus.view)
                    .Value(loadMilliseconds)
                    .Report();
            });
        }
    }
}
