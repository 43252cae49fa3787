/*
 * Returns a pooled loading screen to the prefab pool once its display controller finishes hiding.
 * The Hidden subscription lasts only from retrieval to return. On hide, the screen manager is
 * pointed back at the bootstrap's loading screen before this instance is recycled.
 */
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker.Unity;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// Handles recycling a {@Wellezo.Casino.Unity.ObjectPool.PrefabPool} GameObject instance when its controller has hidden.
    /// </summary>
    public class LoadingScreenRecycler : Wellezo.Casino.Unity.Behavior, IPoolable
    {
        [UnityEngine.SerializeField] private LoadingScreenDisplayController controller;

        public void Awake()
        {
            AssertTrue(this.controller != null, "LoadingScreenRecycler {0}: Controller object must be set in the inspector.", this.gameObject.name);
        }
        public void OnRetrievedFromPool()
        {
            // Subscribing here and unsubscribing on return keeps a reused instance at one handler
            // per trip out of the pool.
            controller.Hidden += OnHidden;
        }

        public void OnReturnedToPool(UnityEngine.GameObject instance)
        {
            controller.Hidden -= OnHidden;
        }

        private void OnHidden(LoadingScreenDisplayController sender)
        {
            var bootstrap = Bootstrap.instance as PokerBootstrap;
            if (bootstrap == null)
            {
                Wellezo.Casino.Singleton<Wellezo.Casino.Log>.instance.Error("LoadingScreenRecycler: Bootstrap is null or does not contain loading screen information.");
                return;
            }
            ScreenManager.instance.SetLoadingScreenObject(bootstrap.loadingScreen);
            PrefabPoolManager.instance.Recycle(gameObject);
        }
    }
}
