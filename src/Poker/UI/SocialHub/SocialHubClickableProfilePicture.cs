using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Poker.UI.Profile;

namespace Wellezo.Poker.UI.SocialHub
{
    /// <summary>
    /// Profile picture whose press shows a loading spinner for a short delay. The collider is
    /// enabled only by a remote switch.
    /// </summary>
    public class SocialHubClickableProfilePicture : DynamicClickableProfilePicture
    {
        private LoadingSpinner loadingSpinner;
        #region Unity
        protected override void Awake()
        {
            base.Awake();
            loadingSpinner = new LoadingSpinner(gameObject);
        }

        private void Start()
        {
            // The spinner starts stopped, so it shows only after a qualifying press.
            loadingSpinner.Stop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (loadingSpinner != null)
            {
                loadingSpinner.Dispose();
                loadingSpinner = null;
            }

            // Cancels a pending delayed Stop so it cannot run against the disposed spinner.
            CasinoUtility.CancelInvokeByRequester(this);
        }
        #endregion


        protected override bool shouldEnableCollider()
        {
            return CasinoApp.instance.levers.Get("feature.UnifiedClient.useRedesignedHalfscreenPopup", false);
        }

        protected override void OnPress(bool isDown)
        {
            base.OnPress(isDown);

            // The spinner runs only for a press that began on this picture and stayed inside its
            // collider.
            if( pictureCollider != null 
                && this.PressInsideSelf(isDown)
                && pictureCollider.DidPressStayInsideSelf())
            {
                loadingSpinner.Start();

                // A hack to make a friendlier user experience. We don't
                // want the button to go away immediately because then the
                // player can't see the user interaction feedback. The delay
                // gives them time to see it.
                CasinoUtility.InvokeAfterDelay(this, 1000, () => 
                {
                    loadingSpinner.Stop();
                });
            }
        }
    }
}
