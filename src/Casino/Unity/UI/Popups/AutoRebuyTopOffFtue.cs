/*
 * Shows a help popup in the lobby with the player's profile picture and a button that opens the
 * Hold'em table selector. OnDisplayed starts the picture download and hooks up the button, and
 * OnDismissed unhooks it. Pressing the button stores two per-user flags, opens the selector popup
 * with screen-blocking dismissal, and then dismisses this popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Tracking.ZTrack;

using Wellezo.Poker.Auth;

namespace Wellezo.Casino.Unity.UI.Popups
{
    /// <summary>
    /// Class representing popup.
    /// </summary>
    public class AutoRebuyTopOffFtue : Popup
    {
        [RequireField]
        public UIButton openHoldemSelector;

        [RequireField]
        public UITexture chicklet;

        private string profilePicUrl;
        private PokerUserData pokerUserData;

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            // Outside the lobby screen the popup dismisses itself right away.
            if (GameObject.Find("LobbyScreen") == null)
            {
                Log.instance.Warning("AutoRebuyTopOffFtue.OnDisplayed: Declined to show the popup outside of the lobby screen.");
                Dismiss();
            }
            LoadProfilePic();
            EventDelegate.Add(openHoldemSelector.onClick,gotoHoldemSelector);
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        private void LoadProfilePic()
        {
            if (CasinoApp.instance.user != null && CasinoApp.instance.user.userData != null)
            {
                // Only poker user data carries a picture URL; other data types, or a null picBig,
                // return without showing the chicklet.
                pokerUserData = CasinoApp.instance.user.userData as PokerUserData;

                if (pokerUserData == null)
                {
                    return;
                }

                profilePicUrl = pokerUserData.picBig;

                if (profilePicUrl == null)
                {
                    return;
                }
            }

            // When there is no user, the field keeps any URL left from an earlier call.
            if (!(string.IsNullOrEmpty(profilePicUrl)))
            {
                BehaviorSingleton<AssetManager>.instance.LoadExternalAsset<Texture2D>(this.gameObject, profilePicUrl, AssetLoadCallback, ProfilePictureCacheStrategy.Name);
            }
            else
            {
                Log.instance.Warning("Trying to fetch null profile pic");
                // An empty URL still shows the chicklet, with whatever texture it already had.
                chicklet.enabled = true;
            }
        }

        private void AssetLoadCallback(string path, UnityEngine.Object asset)
        {
            Texture2D downloadedPicture = asset as Texture2D;

            if (asset != null)
            {
                chicklet.mainTexture = downloadedPicture;
            }

            // The chicklet is shown even when the load returned nothing, and it then keeps its
            // previous texture.
            chicklet.enabled = true;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            // Pairs with the Add in OnDisplayed so that repeated displays do not stack click
            // handlers.
            EventDelegate.Remove(openHoldemSelector.onClick, gotoHoldemSelector);
            return PopupDismissedEventArgs.EmptyInstance;
        }

        private void gotoHoldemSelector()
        {
            string popupName = "HoldemTableSelectorPopup";

            if (string.IsNullOrEmpty(popupName))
            {
                return;
            }

            //mark it dirty, so this doesn't trigger again for the user
            Casino.Config.ILocalStorage store = Casino.Config.LocalStorage.instance;
            // Both help flags are stored for the user before the selector popup is requested.
            store.SetBoolForUser("holdem.AutoRebuyHelp", true);
            store.SetBoolForUser("holdem.AutoTopOffHelp", true);

            PopupFactory.instance.CreatePopup(
                popupName,
                (GameObject popup) => {
                    Popup p = popup.GetComponent<Popup>();
                    // The selector is set to BlockScreen dismissal once its GameObject has been
                    // created.
                    p.dismissType = Popup.PopupDismissType.BlockScreen;
                },
                false
            );
            Dismiss();
        }
    }
}
