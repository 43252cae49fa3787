/*
 * Fills a grid with one selectable card per slots room returned by the session. Start makes sure
 * the session is logged in, chaining the login into the room list request when needed, and each
 * callback unsubscribes itself so it acts only once. For every room, the card prefab for its theme
 * is loaded through the AssetManager and cached by theme. The card is then instantiated under the
 * grid, tagged with the room's id and theme, and attached to the nearest enclosing View. OnDestroy
 * drops the session handlers and any pending asset callbacks for this object.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker.Slots.Common.Smartfox;
using System.Collections.Generic;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class SlotMachineSelector : Behavior
    {
        // Serialized fields
        public GameObject gridObject;


        // Instance variables
        private delegate void CardPrefabLoadHandler(GameObject cardPrefab);

        protected SlotsSession slotsSession = null;
        /// <summary>
        /// Maps each theme to its loaded card prefab. The dictionary is created on first use, so
        /// rooms that share a theme reuse the prefab once it has arrived.
        /// </summary>
        private Dictionary<string, GameObject> cardPrefabs = null;
		private View view = null;


        #region Behavior Overrides

        public void Awake()
        {
            AssertTrue(gridObject != null, "girdObject was null", "slots");
            slotsSession = Singleton<SlotsSession>.instance;
        }

        public void Start()
        {
            // Searches this object and then each ancestor for the first View. When none is found,
            // view stays null and the cards are not attached to any View.
            for (Transform t = transform; t != null && view == null; t = t.parent)
            {
                view = t.GetComponent<View>();
            }

            // Clears any previously chosen room while the player is at the selector.
            slotsSession.roomId = -1;
            if (slotsSession.isLoggedIn)
            {
                Log.instance.Channel("SlotsDebug", "User is already logged into Slots, so retrieving room list.");
                slotsSession.getRoomListSuccess += OnGetRoomListSuccess;
                slotsSession.GetRoomList();
            }
            else
            {
                Log.instance.Channel("SlotsDebug", "User is not logged into Slots yet, so logging in now.");
                slotsSession.casinoLoginSuccess += OnCasinoLogin;
                slotsSession.LogIn();
            }
        }

        public void OnDestroy()
        {
            slotsSession.casinoLoginSuccess -= OnCasinoLogin;
            slotsSession.getRoomListSuccess -= OnGetRoomListSuccess;
            // Pending load callbacks for this object are removed so they do not run after it is
            // gone; the check skips this when the AssetManager no longer exists.
            if (BehaviorSingleton<AssetManager>.IsInstanceValid())
            {
                BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(gameObject);
            }
        }
        #endregion

        /// <summary>
        /// Runs once, because it unsubscribes itself before requesting the room list.
        /// </summary>
        protected void OnCasinoLogin()
        {
            slotsSession.casinoLoginSuccess -= OnCasinoLogin;

            slotsSession.getRoomListSuccess += OnGetRoomListSuccess;
            slotsSession.GetRoomList();
        }

        private void LoadPrefabForTheme(string theme, CardPrefabLoadHandler onCardPrefabLoadComplete)
        {
            if (cardPrefabs == null)
            {
                cardPrefabs = new Dictionary<string, GameObject>();
            }

            // A cached theme calls the handler at once, without waiting for a load.
            if (cardPrefabs.ContainsKey(theme))
            {
                onCardPrefabLoadComplete(cardPrefabs[theme]);
                return;
            }

            string selectorCardPrefabName = string.Format("Slots{0}SelectorCardPrefab", theme);
            BehaviorSingleton<AssetManager>.instance.Load<GameObject>(gameObject, selectorCardPrefabName, delegate(string name, Object asset)
            {
                GameObject cardPrefab = asset as GameObject;
                // A failed load never calls the handler, so no card is made for that room.
                if (asset != null)
                {  
                    // Two rooms with the same theme can both start a load before either one
                    // finishes; this check keeps the second arrival from adding a duplicate key.
                    if (!cardPrefabs.ContainsKey(theme))
                    {
                        cardPrefabs.Add(theme, cardPrefab);
                    }
                    
                    onCardPrefabLoadComplete (cardPrefab);
                }

            });
        }

        protected void OnGetRoomListSuccess(List<CasinoRoom> rooms)
        {
            slotsSession.getRoomListSuccess -= OnGetRoomListSuccess;

            var grid = gridObject.GetComponent<UIGrid>();

            for (int i = 0, n = rooms.Count; i < n; i++)
            {
                // room is declared inside the loop body, so each delegate captures its own room
                // rather than the last one.
                CasinoRoom room = rooms[i];
                LoadPrefabForTheme(room.theme, delegate(GameObject cardPrefab)
                {
                    GameObject cardInstance = Instantiate(cardPrefab) as GameObject;
                    cardInstance.SetParentKeepLocalTransformation(gridObject);
    
                    SlotMachineSelectorCard card = cardInstance.GetComponent<SlotMachineSelectorCard>();
                    card.roomId = room.id;
                    card.cardName = room.theme;

                    // Cards arrive one by one as their loads finish, so the grid is flagged for a
                    // new layout after each card.
                    grid.repositionNow = true;
					if (view != null)
					{
						view.Attach(cardInstance);
					}
                });
            }
        }
    }
}
