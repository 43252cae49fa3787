/*
 * Loads and places the 3D table scene prefab that matches the current table. It waits for
 * PokerTableFeature, takes a scene name from the table's scene config prefab or else from its game
 * type and server type, and loads PrefabPrefix plus that name through AssetManager. If the table
 * is not known yet, it subscribes to table events and tries again on each event until a scene has
 * been instantiated. Failed loads fall back from a custom prefab to the game-type scene, and from
 * there to the default Holdem scene.
 */
using UnityEngine;

using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Utility;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;

namespace Wellezo.Poker.UI.Screens
{
    public class TableScene : Behavior, IEventListener
    {
        public const string DefaultHoldemScene = "Holdem";
        public const string JumpScene = "Jump";
        public const string MTTScene = "MTT";
        public const string SitNGoScene = "SitNGo";
        public const string ShootoutScene = "Shootout";

        public const string PrefabPrefix = "3dTable_";
        
        //Scene we're using
        private string tableSceneType = DefaultHoldemScene;
        /// <summary>
        /// Set once a scene has been instantiated; after that, load callbacks and state events do
        /// nothing.
        /// </summary>
        private GameObject tableScene = null;
        /// <summary>
        /// True when tableSceneType came from the scene config, so a failed load knows to retry
        /// with the game-type scene.
        /// </summary>
        private bool isUsingCustomPrefab = false;

        //Configuration
        private TableConfiguration.GameType gameType;
        private ServerInformation.ServerType serverType;
        private TableSceneConfig tableSceneConfig;

        public void Start()
        {
            PokerApp.instance.features.Request<PokerTableFeature>(DoInitialSceneLoad, false);
        }

        private void DoInitialSceneLoad(PokerTableFeature tableFeature)
        {
            // Loads at once when the table is already known, and also when the feature or its
            // state machine is missing, where SetSceneFromFeature loads the current default. A
            // known state machine without a table waits for events instead.
            if(tableFeature == null || tableFeature.tableStateMachine == null || tableFeature.table != null)
            {
                SetSceneFromFeature(tableFeature);
            }

            if(tableFeature != null && tableFeature.tableStateMachine != null)
            {
                tableFeature.tableStateMachine.SubscribeToAllEvents(this);
            }
        }

        void OnDestroy()
        {
            PokerTableFeature feature = PokerApp.instance.features.GetCached<PokerTableFeature>(PokerTableFeature.NAME);
            if(feature != null && feature.tableStateMachine != null)
            {
                feature.tableStateMachine.UnsubscribeFromAllEvents(this);
            }
        }

        public void SetSceneFromFeature(PokerTableFeature tableFeature)
        {
            // With no usable feature, the current tableSceneType is loaded, which is Holdem unless
            // an earlier call changed it.
            if(tableFeature == null || tableFeature.tableStateMachine == null)
            {
                Log.instance.Error("TableScene::SetSceneFromFeature: invalid table feature, setting default table");
                SetActiveTableScene();
                return;
            }

            // Reads table with no null check. StateChange and DoInitialSceneLoad check table before calling here.
            gameType = tableFeature.table.config.gameType;
            serverType = tableFeature.table.config.tableServerType;
            tableSceneConfig = tableFeature.table.tableSceneConfig;

            GetTableScene();
            SetActiveTableScene();
        }

        public void GetTableScene()
        {
            // A non-empty prefab name in the scene config overrides the game type entirely.
            if(tableSceneConfig != null && !string.IsNullOrEmpty(tableSceneConfig.prefab))
            {
                isUsingCustomPrefab = true;
                tableSceneType = tableSceneConfig.prefab;
                return;
            }

            isUsingCustomPrefab = false;
            switch(gameType)
            {
                case TableConfiguration.GameType.Jump:
                    tableSceneType = JumpScene;
                    break;
                case TableConfiguration.GameType.Mtt:
                    tableSceneType = MTTScene;
                    break;
                case TableConfiguration.GameType.Challenge:
                    tableSceneType = DefaultHoldemScene;
                    break;
                case TableConfiguration.GameType.Tournament:
                    tableSceneType = SitNGoScene;
                    // Tournament tables on a Shootout server use the Shootout scene, and all other
                    // tournaments use SitNGo.
                    if(serverType == ServerInformation.ServerType.Shootout)
                    {
                        tableSceneType = ShootoutScene;
                    }
                    break;
                default:
                    Log.instance.Error("TableScene::GetTableScene failed to find gameType={0}, setting as default table scene", gameType);
                    tableSceneType = DefaultHoldemScene;
                    break;
            }
        }

        public void SetActiveTableScene()
        {
            // Example: an Mtt table with no custom prefab loads "3dTable_MTT"; the result arrives
            // in OnSceneLoadComplete.
            BehaviorSingleton<AssetManager>.instance.Load<GameObject>(this, PrefabPrefix + tableSceneType, OnSceneLoadComplete);
        }

        private void OnSceneLoadComplete(string name, Object asset)
        {
            // Later callbacks are ignored once a scene exists, for example when more than one load
            // was requested before the first one finished.
            if(tableScene != null)
            {
                return;
            }

            if(asset == null)
            {
                // Fallback chain: a failed config prefab clears the config and picks the game-type
                // scene; a failed game-type scene switches to Holdem; a failed Holdem load throws,
                // which ends the retries.
                if(tableSceneType == DefaultHoldemScene)
                {
                    throw new System.ArgumentException("Default table scene was not able to be loaded.");
                }
                else if(isUsingCustomPrefab)
                {
                    tableSceneConfig = null;
                    GetTableScene();
                }
                else
                {
                    tableSceneType = DefaultHoldemScene;
                }
                SetActiveTableScene();
                return;
            }

            // The scene is instantiated under this object, with the fixed local scale, position
            // and rotation set just below.
            tableScene = Object.Instantiate(asset) as GameObject;
            tableScene.transform.parent = transform;
            tableScene.transform.localScale = new Vector3(129.0f, 129.0f, 129.0f);
            tableScene.transform.localPosition = Vector3.zero;
            tableScene.transform.localRotation = Quaternion.Euler(System.Convert.ToSingle(0.729), 0, 0);
        }

        #region IEventListener implementation
        public void OnGameEvent(string eventName, CheckableDictionary data)
        {
            StateChange();
        }
        #endregion

        private void StateChange()
        {
            // Once a scene exists, further events are ignored; events that arrive before the table
            // is known also do nothing.
            if(null != tableScene)
            {
                return;
            }

            PokerTableFeature smartfoxFeature = PokerApp.instance.features.GetCached<PokerTableFeature>(PokerTableFeature.NAME);
            if(smartfoxFeature == null || smartfoxFeature.table == null)
            {
                return;
            }

            SetSceneFromFeature(smartfoxFeature);
        }
    }
}
