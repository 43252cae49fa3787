using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// Shows a profile picture at a larger size. The texture is set through LoadProfilePic.
    /// </summary>
    public class BigProfilePicPopup : Popup
    {
        public UITexture profilePic;

        /// <summary>
        /// Return details about a popup displayed event.
        /// </summary>
        /// <returns></returns>
        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }
        /// <summary>
        /// Return details about a popup dismissed event.
        /// </summary>
        /// <returns></returns>
        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }

        /// <summary>
        /// API for setting the Profile picture
        /// </summary>
        /// <param name="texture"></param>
        public void LoadProfilePic(Texture texture)
        {
            // A null texture is logged and ignored, leaving any earlier picture in place.
            if (texture == null)
            {
                Singleton<Log>.instance.Warning("Trying to set null profile pic");
                return;
            }

            this.profilePic.mainTexture = texture;
        }
    }
}
