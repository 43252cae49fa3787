/*
 * StartPriming asks PrefabPoolManager to prime a pool for each non-empty name in prefabNames and
 * counts the outstanding requests. OnPrefabPrimed decrements that count and raises PrefabsPrimed
 * when it reaches zero.
 */
namespace Wellezo.Casino.Unity.UI
{
    using UnityEngine;
    using Wellezo.Casino.Unity.ObjectPool;

    /// <summary>
    /// Primes (preloads) the prefab pool to avoid dropped frames
    /// due to PrefabPool primes when they are opened later.
    /// </summary>
    public class PrefabPoolPrimer : Behavior
    {
        public const string LogChannel = "PrefabPoolPrimer";

        public string[] prefabNames;
        private int numPrefabsLoading;

        public event PrefabsPrimedHandler PrefabsPrimed;
        public delegate void PrefabsPrimedHandler();

        public void StartPriming()
        {
            this.numPrefabsLoading = 0;

            for(int i = 0; i < prefabNames.Length; i++)
            {
                string prefabName = this.prefabNames[i];
                // Empty names are logged and skipped without being counted, so they never hold
                // back PrefabsPrimed.
                if(string.IsNullOrEmpty(prefabName))
                {
                    Log.instance.Error("Invalid prefab name supplied to PrefabPoolPrimer");
                    continue;
                }

                numPrefabsLoading++;
                PrefabPoolManager.instance.PrimePool(prefabName, OnPrefabPrimed, 1);
                Log.instance.Channel(LogChannel, "Priming prefab with name=\"{0}\"", prefabName);
            }

            // With no valid names no callback will arrive, so the event is raised here directly.
            if(this.numPrefabsLoading == 0 && this.PrefabsPrimed != null)
            {
                this.PrefabsPrimed();
            }
        }

        private void OnPrefabPrimed(GameObject prefab)
        {
            if(prefab == null)
            {
                Log.instance.Warning("Priming failure, a prefab was not loadable");
            }
            else
            {
                Log.instance.Channel(LogChannel, "Primed prefab with name=\"{0}\"", prefab.name);
            }

            // A failed prime still counts as done. For names "a", "", "b" the count starts at 2,
            // and the second callback, successful or not, raises PrefabsPrimed.
            numPrefabsLoading--;
            if(numPrefabsLoading == 0 && PrefabsPrimed != null)
            {
                Log.instance.Channel(LogChannel, "All prefabs primed");
                PrefabsPrimed();
            }
        }
    }
}
