/*
 * Opens a back menu popup at the table, either from a press on this object or from the Escape key,
 * and records a tracking counter each time the menu is shown or toggled. The popup is created
 * through PopupFactory and kept in menu, and later calls only flip its active state. Enabling or
 * disabling this component dismisses the popup if one has been created. Tracking goes to a failure
 * report instead of a counter when either the game mode or the table cannot be read.
 */
using UnityEngine;
using Wellezo.Casino.Unity;

using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.UI.Screens
{
    public class TableBackButton : Casino.Unity.Behavior
    {
        private const string ZTrackCounter      = "table";
        private const string ZTrackKingdom      = "menu";
        private const string ZTrackGenus        = "click";

        private const string BackMenuPopupName  = "BackMenu";

        /// <summary>
        /// Parent the popup is attached under; Awake falls back to this object's own transform when
        /// the field is not set in the inspector.
        /// </summary>
        [SerializeField]
        private Transform   menuAnchor;

        /// <summary>
        /// Stays null until OnPopupLoaded succeeds; ShowMenu uses it to choose between requesting
        /// the popup and toggling it.
        /// </summary>
        private GameObject  menu;
        private Popup       menuPopup;
        
        void Awake()
        {
            if (menuAnchor == null)
            {
                Log.instance.Error("TableBackButton.Awake: menuAnchor is not specified! Using self trans");
                menuAnchor = gameObject.transform;
            }
        }
        
        void OnEnable()
        {
            if (menuPopup != null)
            {
                menuPopup.Dismiss();
            }
        }
        
        void OnDisable()
        {
            if (menuPopup != null)
            {
                menuPopup.Dismiss();
            }
        }

        public void OnPress(bool isDown)
        {
            if (this.PressInsideSelf(isDown))
            {
                ShowMenu();
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape first tries to dismiss the first non-blocking popup; the menu is shown
                // only when nothing was dismissed and no blocking popup is up.
                if (!PopupManager.instance.popupDisplayer.DismissFirstNonBlockingPopup() &&
                    !PopupManager.instance.popupDisplayer.HasBlockingPopup())
                {
                    ShowMenu();
                }
            }
        }

        private void ShowMenu()
        {
            if (menu == null)
            {
                // The popup arrives later in OnPopupLoaded, and menu stays null until then, so
                // another call before that callback requests the popup again.
                PopupFactory.instance.CreatePopup(BackMenuPopupName, OnPopupLoaded, false);
            }
            else
            {
                menu.SetActive(!menu.activeSelf);
            }
            
            // Tracking runs on every call, whether the menu was just requested, opened or closed.
            TrackMenuView();
        }

        private void OnPopupLoaded(GameObject popup)
        {
            if (popup == null)
            {
                Log.instance.Error("TableBackButton.OnPopupLoaded: popup load failure!");
            }
            else
            {
                menu        = popup;
                menuPopup   = menu.GetComponent<Popup>();
                
                menu.SetActive(true);
                // The popup is placed under menuAnchor before SetIdentityTransformation is applied
                // to its transform.
                menu.transform.SetParent(menuAnchor);
                menu.transform.SetIdentityTransformation();
            }
        }

        private void TrackMenuView()
        {
            var zMissHappened       = false;
            string gameMode         = ZTrackUtil.CurrentGameMode();
            string currentNumPlayers= null;
            if(gameMode == null)
            {
                zMissHappened       = true;
            }
            PokerTableFeature smartfoxFeature = PokerApp.instance.features.GetCached<PokerTableFeature>(PokerTableFeature.NAME);
            if(smartfoxFeature == null || smartfoxFeature.table == null)
            {
                zMissHappened       = true;
            }
            else
            {
                currentNumPlayers   = smartfoxFeature.table.numPlayersAtTable.ToString();
            }
            // A missing game mode or a missing table sends the same fields to
            // FailedToMakeZTrackCall instead of AppendCounter; currentNumPlayers stays null when
            // the table is missing.
            if(zMissHappened)
            {
                Wellezo.Casino.Tracking.ZTrack.ZTrackPhpWrapper.FailedToMakeZTrackCall(
                    ZTrackCounter, null, ZTrackKingdom, gameMode, null, currentNumPlayers, ZTrackGenus, null);
            }
            else
            {
                ZTrackPhpWrapper.instance.AppendCounter(
                    ZTrackCounter, null, ZTrackKingdom, gameMode, null, currentNumPlayers, ZTrackGenus, null);
            }
        }
    }
}
