using UnityEngine;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Casino.Unity.Audio.Messages
{
    /// <summary>
    /// Opens the challenges hub, the popup listing the player's challenges and rewards. Only one
    /// is opened at a time: a second request while one is loading or shown is ignored.
    /// </summary>
    public static class ChallengesHubPopup
    {
        public const string PopupName = "ChallengesHubPopup";

        private static GameObject openHub;
        private static bool isLoading;

        public static void OpenChallengesHub()
        {
            if (isLoading || openHub != null)
            {
                Log.instance.Warning("ChallengesHubPopup.OpenChallengesHub: the hub is already open");
                return;
            }

            isLoading = true;
            PopupFactory.instance.CreatePopup(PopupName, popup =>
            {
                isLoading = false;
                openHub = popup;
                if (popup == null)
                {
                    Log.instance.Error("ChallengesHubPopup.OpenChallengesHub: could not create popup={0}", PopupName);
                }
            });
        }
    }
}
