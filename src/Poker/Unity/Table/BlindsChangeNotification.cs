//**
//* Banner that informs users that the blinds have increased.
//*/

using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.Unity.Table
{
    /// <summary>
    /// Shows a banner with the current small and big blinds each time a started tournament's big
    /// blind differs from the last one seen. It checks the table once when enabled and again on
    /// every table game event.
    /// </summary>
    public class BlindsChangeNotification : Behavior, IEventListener
    {
        /// <summary>
        /// Localized with two arguments, the formatted small blind and then the formatted big
        /// blind, to build the banner body text.
        /// </summary>
        [SerializeField] private string blindsChangeLocalizationKey = "blindsincreased.message";    //Wellezo.Casino.LocalizationDictionary key for i18n purposes
        /// <summary>
        /// Passed to PopupFactory.CreateBanner; if this is empty, an error is logged and no banner
        /// is created.
        /// </summary>
        [SerializeField] private string blindsChangePopupName = "Banner Popup";                      //Name of the prefab for the popup

        /// <summary>
        /// Holds the big blind that last produced a banner, or 0 outside a started tournament.
        /// Example: 0, then the table reports 200, so a banner shows and this becomes 200; another
        /// event at 200 shows nothing; 400 shows a banner again.
        /// </summary>
        private long previousBigBlind;  //Untouched value of previous BB

        private void OnEnable()
        {
            PokerTableFeature pokerTableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if(pokerTableFeature == null || pokerTableFeature.tableStateMachine == null)
            {
                Log.instance.Error("BlindsChangeNotification.OnEnable could not subscribe to table game events");
                return;
            }

            pokerTableFeature.tableStateMachine.SubscribeToAllEvents(this);

            // Checking right away covers a tournament already running at enable time. The field is
            // not reset on disable, so re-enabling at the same big blind shows no banner.
            DetermineState();
        }

        /*Clearing subscribers to events*/
        private void OnDisable()
        {
            PokerTableFeature pokerTableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if(pokerTableFeature != null && pokerTableFeature.tableStateMachine != null)
            {
                // Paired with the subscription in OnEnable so a disabled object no longer receives
                // table events.
                pokerTableFeature.tableStateMachine.UnsubscribeFromAllEvents(this);
            }
        }

        /*Whenever a table game event arrives, DetermineState() is called*/
        public void OnGameEvent(string eventName, CheckableDictionary data)
        {
            // The event name and data are ignored; any event triggers a re-check, and repeated
            // events at an unchanged big blind show nothing.
            DetermineState();
        }

        /*Checks to see what the new blind value is.*/
        private void DetermineState()
        {
            PokerTableFeature pokerTableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if(pokerTableFeature == null || pokerTableFeature.table == null)
            {
                return;
            }

            if(pokerTableFeature.table.tournamentState != PokerTableModel.TournamentState.Started)
            {
                // Resetting to 0 means the first check after the tournament starts shows a banner
                // for any nonzero big blind.
                previousBigBlind = 0;
                return;
            }

            long currentBigBlind = pokerTableFeature.table.config.bigBlind;
            //Check to see if there is a change in the blind
            if(previousBigBlind != currentBigBlind)
            {
                previousBigBlind = currentBigBlind;
                // Both blinds are read now and captured by the load callback, so the text shows
                // the values at detection time even if the config changes before the prefab
                // finishes loading.
                ShowBlindsChangeBanner(pokerTableFeature.table.config.smallBlind, pokerTableFeature.table.config.bigBlind);
            }
        }

        /*Displays banner*/
        private void ShowBlindsChangeBanner(long smallBlind, long bigBlind)
        {
            if(string.IsNullOrEmpty(blindsChangePopupName))
            {
                Log.instance.Error("[BlindsChangeNotification] - Missing prefab name for blinds change notitfication.");
                return;
            }

            //Creates banner
            PopupFactory.instance.CreateBanner(blindsChangePopupName, delegate(GameObject loadedObject)
            {
                if(loadedObject == null)
                {
                    Log.instance.Error("[BlindsChangeNotification] - Gameobject is null after attempting to get prefabName={0}.", blindsChangePopupName);
                    return;
                }

                // Searches the loaded object and its children, so the Popup may sit below the
                // prefab root.
                Popup bannerPopup = loadedObject.GetComponentInChildren<Popup>();
                if(bannerPopup == null || bannerPopup.bodyLabel == null)
                {
                    Log.instance.Error("[BlindsChangeNotification] - Prefab:{0} is not a Popup or does not have bodyLabel.", blindsChangePopupName);
                    return;
                }

                string smallBlindCurrencyString = StringFormatUtility.FormatLongForShortCurrency(smallBlind);
                string bigBlindCurrencyString = StringFormatUtility.FormatLongForShortCurrency(bigBlind);

                //Localizing strings
                bannerPopup.bodyLabel.text = blindsChangeLocalizationKey.ZLocalize(smallBlindCurrencyString, bigBlindCurrencyString);
            });
        }
    }
}
