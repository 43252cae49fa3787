using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Social.Feature;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.FriendPresence;
using Wellezo.Poker.Table;
using Wellezo.Casino.Smartfox;
using Wellezo.Poker.Smartfox;

namespace Wellezo.Poker.Unity.FriendPresence
{
    // This controller handles the joining of the friend.
    public class JoinFriendCellController : Behavior, IDictionaryDataBindingUpdater
    {
        // These variables are for the join friend button handling. Put here to reuse them with their native types.
        private string zid;
        /// <summary>
        /// Both fields are set by UpdateFromDictionary and are empty strings when the keys are
        /// absent.
        /// </summary>
        private string snuid;

        public void OnJoinFriendPressed()
        {
            var session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
            if (session == null)
            {
                Log.instance.Warning("Attempting to join friend while session is null.");
                return;
            }

            // Only rooms other than 1 are checked for a tournament seat; room 1 goes straight to
            // joining.
            if (session.roomId != 1)
            {
                // User is in a room
                // Check if the user is already seated in a Tournament
                PokerTableFeature feature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");

                // Every link in this chain must be non-null. If any is missing, the join goes
                // ahead without a warning.
                if (feature != null && feature.table != null
                    && feature.table.config != null && feature.table.config.gameType == TableConfiguration.GameType.Tournament
                    && feature.table.isUserSeated)
                {
                    // User is already seated in a Tournament table.  Ask the User if they wish to view the friend.

                    PopupFactory.instance.CreateTwoButtonPopup(
                        "backmenu.rtl.popup.title".ZLocalize(),
                        "backmenu.rtl.popup.body".ZLocalize(),
                        "backmenu.rtl.popup.button.yes".ZLocalize(),
                        "backmenu.rtl.popup.button.no".ZLocalize(),
                        OnPopupCreated
                    );
                    // Returns here so that, in a tournament, JoinFriend runs only from the popup's
                    // left button or its fallbacks.
                    return;
                }
            }

            // User is on Lobby or not seated at a Tournament. Viewing Friend Is OK
            JoinFriend();
        }

        // Implementation of the IDictionaryDataBindingUpdater
        public void UpdateFromDictionary(CheckableDictionary dict)
        {
            zid = dict.GetString("zid", string.Empty);
            snuid = dict.GetString("SnUid", string.Empty);
        }
        		
        /// <summary>
        /// Callback for the TwoButtonPopup that gets created above
        /// Allows the user the option to exit the Tournament Table and join a friend
        /// </summary>
        /// <param name = "popupGameObject">The PopupGameObject.</param>
        private void OnPopupCreated(GameObject popupGameObject)
        {
            // If the popup could not be built, join anyway rather than leave the press with no
            // effect.
            if (popupGameObject == null)
            {
                JoinFriend();
                return;
            }

            var popup = popupGameObject.GetComponent<TwoButtonPopup>();

            if (popup == null)
            {
                JoinFriend();
                return;
            }

            // JoinFriend is subscribed before Dismiss, so the join starts before the popup closes.
            // The right button only dismisses, and the player stays seated.
            popup.leftButtonClicked += JoinFriend;
            popup.leftButtonClicked += popup.Dismiss;
            popup.rightButtonClicked += popup.Dismiss;
        }

        private void JoinFriend()
        {
            var featureRegistry = CasinoApp.instance.features;
            var playerPresence = featureRegistry.InvokeOnCached<PlayerPresenceFeature, Casino.Platform.SmartFox.Packets.Model.PlayerPresence>(playerPresenceFeature =>
                {
                    return playerPresenceFeature.GetLastKnownPresenceOfPlayer(snuid);
                });

            // Null means no known presence for snuid, so the join falls back to the zid. Otherwise
            // it targets that presence's server and room.
            if (playerPresence == null)
            {
                // We don't know wherever this player is so assume offline and use liveJoin.
                featureRegistry.InvokeOnCached<LiveJoinFeature>(liveJoin => liveJoin.JoinFriend(zid));
            }
            else
            {
                // We know where the player is, so join them on that server and room.
                featureRegistry.InvokeOnCached<LiveJoinFeature>(liveJoin => liveJoin.JoinFriend(snuid, playerPresence.serverId, playerPresence.roomId));
            }
        }
    }
}
