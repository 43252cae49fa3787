namespace Wellezo.Poker.UI.Screens
{
    using UnityEngine;
    using Wellezo.Casino.Unity;
    using Wellezo.Casino.Unity.ObjectPool;

    /// <summary>
    /// This class will load in the table background for this screen
    /// The variables you need are on the fsm to control what is loaded
    /// </summary>
    [RequireComponent(typeof(PlayMakerFSM))]
    public class TableBackgroundLoader : Behavior
    {
        private PlayMakerFSM fsm;

        private GameObject prefabInstance;

        /// <summary>
        /// Kick things off when the screen is ready
        /// </summary>
        public void Start()
        {
            // The FSM is only fetched in Start, so Load and InvalidTableServerType must be called
            // after Start has run.
            this.fsm = this.gameObject.GetComponent<PlayMakerFSM>();
        }

        public void Load()
        {
            HutongGames.PlayMaker.FsmString tableBackgroundPrefabName = this.fsm.FsmVariables.FindFsmString("TableBackgroundPrefabName");

            AssertTrue(tableBackgroundPrefabName.Value != null, "tableBackgroundPrefabName.Value was null", "table");
            AssertTrue(tableBackgroundPrefabName.Value != string.Empty, "tableBackgroundPrefabName.Value was string.Empty", "table");

            BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, tableBackgroundPrefabName.Value, transform, OnPrefabInstantiated);
        }

        //Prefab is instantiated, so add it from child gameobject
        public void OnPrefabInstantiated(GameObject newPrefabInstance)
        {
            AssertTrue(newPrefabInstance != null, "newPrefabInstance was null", "table", "prefab");

            // Check if we have already bunched this. If we have recycle it before.
            if (this.prefabInstance != null)
            {
                PrefabPoolManager.instance.Recycle(this.prefabInstance);
                this.prefabInstance = null;
            }

            // if this game object has been destroyed since the request to spawn, cleanup the prefab and move on
            if (!this)
            {
                Wellezo.Casino.Unity.BehaviorSingleton<Wellezo.Casino.Unity.ObjectPool.PrefabPoolManager>.instance.Recycle(newPrefabInstance);
                return;
            }

            this.prefabInstance = newPrefabInstance;
        }

        public void InvalidTableServerType()
        {
            HutongGames.PlayMaker.FsmString tableServerType = this.fsm.FsmVariables.FindFsmString("TableServerType");
            AssertTrue(false, "Invalid TableServerType={0}", tableServerType.Value, "table");
        }

        public void OnDestroy()
        {
            // Pending requests are cancelled so a late callback does not target this destroyed
            // loader.
            if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
            {
                PrefabPoolManager prefabPoolManager = BehaviorSingleton<PrefabPoolManager>.instance;
                prefabPoolManager.RemovePrefabRequest(this);
                prefabPoolManager.Recycle(this.prefabInstance);
                this.prefabInstance = null;
            }
        }
    }
}
