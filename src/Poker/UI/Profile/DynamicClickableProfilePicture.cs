using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Unity.Profile;

namespace Wellezo.Poker.UI.Profile
{
    /// <summary>
    /// A player's picture in a list (friends, recent players) that opens the player's profile when
    /// tapped. The player comes from the row's data ("snid:uid" under snUidKey). The collider that
    /// takes the taps is switched on only where the subclass allows it.
    /// </summary>
    public class DynamicClickableProfilePicture : Behavior, IDictionaryDataBindingUpdater
    {
        [SerializeField]
        protected Collider pictureCollider;

        [SerializeField]
        private string snUidKey = "SnUid";

        private string playerSnUid;
        private ICancelable profileRequest = EmptyCancelable.Instance;

        protected virtual void Awake()
        {
            if (pictureCollider != null)
            {
                pictureCollider.enabled = shouldEnableCollider();
            }
        }

        protected virtual void OnDestroy()
        {
            profileRequest.Cancel();
        }

        protected virtual bool shouldEnableCollider()
        {
            return true;
        }

        public void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            playerSnUid = dictionary.GetString(snUidKey, null);
        }

        protected virtual void OnPress(bool isDown)
        {
            if (!this.PressInsideSelf(isDown) || pictureCollider == null || !pictureCollider.enabled)
            {
                return;
            }

            Snid snid;
            Uid uid;
            if (string.IsNullOrEmpty(playerSnUid) || !SnidUid.SnidUidFromZid(playerSnUid, out snid, out uid))
            {
                Log.instance.Warning("DynamicClickableProfilePicture on {0} has no player to show", name);
                return;
            }

            profileRequest.Cancel();
            profileRequest = CasinoApp.instance.features.Request<UserProfile>(profile => profile.ShowProfileForUser(snid, uid));
        }
    }
}
