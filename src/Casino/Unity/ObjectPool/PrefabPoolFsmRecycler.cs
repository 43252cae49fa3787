using UnityEngine;

using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;

namespace Wellezo.Casino.Unity.ObjectPool
{
    /// <summary>
    /// For PlayMaker FSM's we need to restart the FSM's when they are taken out of the pool by this component.
    /// </summary>
    public class PrefabPoolFsmRecycler : Behavior, IPoolable
    {
        /// <summary>
        /// Reached through the pool's broadcast on retrieval. Stops and restarts each FSM so a
        /// reused instance starts from its start state, then restores the component's own
        /// RestartOnEnable setting.
        /// </summary>
        public void OnRetrievedFromPool()
        {
            PlayMakerFSM[] fsms = gameObject.GetComponentsInChildren<PlayMakerFSM>();

            foreach (PlayMakerFSM fsm in fsms)
            {
                if (fsm == null || fsm.Fsm == null)
                {
                    continue;
                }

                HutongGames.PlayMaker.Fsm internalFsm = fsm.Fsm;

                // RestartOnEnable is forced on only around Stop and set back before Start.
                bool previousRestartOnEnable = internalFsm.RestartOnEnable;
                internalFsm.RestartOnEnable = true;
                internalFsm.Stop();
                internalFsm.RestartOnEnable = previousRestartOnEnable;
                internalFsm.Start();
            }
        }

        /// <summary>
        /// Nothing to reset on return; FSMs are restarted on the next retrieval.
        /// </summary>
        public void OnReturnedToPool(GameObject gameObject)
        {
            //Do nothing
        }
    }
}
