using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;
using Wellezo.Poker.UI.Screens;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups
{
    /// <summary>
    /// Back Menu popup 
    /// </summary>
    public class BackMenu : Popup
    {
        /// <summary>
        /// Back Menu items animation event
        /// </summary>
        public const string BackMenuItemsAnimationEvent = "StartIdle";

        /// <summary>
        /// UIGrid component for organising the menu-items
        /// </summary>
        [SerializeField]
        private UIGrid itemsGrid;

        /// <summary>
        ///  List of child menu items
        /// </summary>
        protected List<GameObject> childrenItems;

        /// <summary>
        /// Called first time
        /// </summary>
        private void Awake()
        {
            // Falls back to the first UIGrid among the children when none is assigned.
            if (this.itemsGrid == null)
            {
                this.itemsGrid = this.gameObject.GetComponentInChildren<UIGrid>();
            }

            // Missing the grid only logs here. AddMenuItems then returns early and the menu stays
            // empty.
            if (this.itemsGrid == null)
            {
                Singleton<Log>.instance.Error("BackMenu.Awake: can not find UIGrid component for populating items!");
            }
        }

        /// <summary>
        /// Called when we activate this script for the first time
        /// </summary>
        public override void Start()
        {
            base.Start();

            // Items come from levers and depend on the current table. Subclasses can override
            // GetHoldemScreenMenuItems.
            this.AddMenuItems(this.GetHoldemScreenMenuItems());
        }

        /// <summary>
        /// Returns holdem screen items from levers
        /// </summary>
        public virtual string[] GetHoldemScreenMenuItems()
        {
            // Precedence is as follows. No cached table gives the default items. An Mtt server
            // type wins over the Jump game type. Any other table gives holdem items. Each lever
            // defaults to null, which yields an empty menu.
            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (tableFeature == null) 
            {
                Singleton<Log>.instance.Error("Could not retrieve tableFeature in BackMenu.cs");
                return CasinoApp.instance.levers.Get<string[]>("feature.UnifiedClient.DefaultBackMenuItems", null);
            }
            if (tableFeature.table.config.tableServerType == ServerInformation.ServerType.Mtt) 
            {
                return CasinoApp.instance.levers.Get<string[]>("feature.UnifiedClient.MttBackMenuItems", null);                
            }
            else if (tableFeature.table.config.gameType == TableConfiguration.GameType.Jump)
            {
                return CasinoApp.instance.levers.Get<string[]>("feature.UnifiedClient.JumpBackMenuItems", null);
            }
            return CasinoApp.instance.levers.Get<string[]>("feature.UnifiedClient.HoldemBackMenuItems", null);
        }

        /// <summary>
        /// Adds menu items to the grid
        /// </summary>
        /// <param name="menuItems"></param>
        protected void AddMenuItems(string[] menuItems)
        {
            if (this.itemsGrid == null)
            {
                Singleton<Log>.instance.Error("BackMenu.AddMenuItems: invalid itemsGrid!");
                return;
            }

            int id = 0;
            int itemsCount = 0;
            if (menuItems != null)
            {
                itemsCount = menuItems.Length;
            }
            // itemsCount counts loads still outstanding. Each callback decrements it, valid or
            // not, and the last one triggers the grid layout.
            this.childrenItems = new List<GameObject>(itemsCount);
            // A null list is treated as empty. In that case no callback runs, so Reposition and
            // the idle animations never start.
            foreach (string path in menuItems ?? new string[0])
            {
                // Copied per iteration so each callback keeps its own index rather than the value
                // id holds when the load completes.
                int currentId = id;
                
                BehaviorSingleton<AssetManager>.instance.Load<GameObject>(this.gameObject, path,
                    (string assetPath, UnityEngine.Object asset) =>
                    {
                        //instantiate the asset
                        GameObject itemChild = GameObject.Instantiate(asset) as GameObject;
                        
                        //validate the asset has BaseBackMenuScript object
                        BaseBackMenuScript backMenuScript = itemChild.GetComponent<BaseBackMenuScript>();
                        
                        if (backMenuScript != null && backMenuScript.isValid())
                        {
                            // A two-digit index prefixes the name, so item 3 loaded from "menu/x"
                            // becomes "03_menu/x". This keeps the configured order by name even
                            // when loads finish out of order.
                            itemChild.name = currentId.ToString("D2") + "_" + assetPath;
                            itemChild.transform.parent = this.itemsGrid.transform;
                            // Assigning a parent keeps world scale, so the local scale is reset to
                            // one afterwards.
                            itemChild.transform.localScale = Vector3.one;
                            backMenuScript.onReleaseInside += OnMenuButtonClick;
                            this.childrenItems.Add(itemChild);
                        }
                        else
                        {
                            // Items without a valid BaseBackMenuScript are discarded but still
                            // count toward completion below.
                            GameObject.Destroy(itemChild); //invalid menu ...
                        }

                        --itemsCount;
                        if (itemsCount <= 0)
                        {
                            // Removing before adding keeps exactly one subscription on the grid.
                            itemsGrid.onReposition -= this.StartItemsAnimations;
                            itemsGrid.onReposition += this.StartItemsAnimations;
                            itemsGrid.Reposition();
                        }
                    }
                 );

                ++id;
            }
        }

        /// <summary>
        /// Called when we are clicking on one menu item
        /// </summary>
        private void OnMenuButtonClick()
        {
            this.Dismiss();
        }

        /// <summary>
        /// start all the popup items idle animations
        /// </summary>
        private void StartItemsAnimations()
        {
            // childrenItems stays null until AddMenuItems gets past its grid check.
            if (this.childrenItems != null)
            {
                foreach (GameObject child in this.childrenItems)
                {
                    PlayMakerFSM backMenuListItemState = child.GetComponent<PlayMakerFSM>();
                    if (backMenuListItemState != null)
                    {
                        backMenuListItemState.SendEvent(BackMenuItemsAnimationEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Called when destroying the script
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            if (BehaviorSingleton<AssetManager>.IsInstanceValid())
            {
                // Drops pending load callbacks for this object so none fire after the menu is
                // gone. Skipped when the asset manager is already gone.
                BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(this.gameObject);
            }
        }

        /// <summary>
        /// Triggered when Popup Has Been Displayed
        /// </summary>
        /// <returns>
        /// A PopupDisplayedEventArgs object with proper values set
        /// </returns>
        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        /// <summary>
        /// Triggered when Popup Has Been Dismissed
        /// </summary>
        /// <returns>
        /// A PopupDismissedEventArgs object with proper values set
        /// </returns>
        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }
    }
}
