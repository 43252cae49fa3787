/*
 * Playmaker action that relays a DynamicViewDataSource's initialized and refreshed callbacks as
 * FSM events while its state is active. OnEnter finds the component on the given object and
 * subscribes both handlers. If the source is already initialized, it sends the already-initialized
 * event at once. This path never calls Finish, so the action keeps listening. OnExit removes the
 * same handlers so a later callback does not reach a state that has been left.
 */
using HutongGames.PlayMaker;
using Wellezo.Casino.Unity.UI;

namespace Wellezo.Casino.Unity.Playmaker
{
    [ActionCategory("Data Sources")]
    [Tooltip("Forwards the initialized and refresh events from a data source")]
    public class DataSourceListener : FsmStateAction
    {
        [Tooltip("Event to send when the data source is initialized")]
        public FsmEvent initializedEvent;

        [Tooltip("Event to send when the data source is refereshed")]
        public FsmEvent refreshedEvent;

        [Tooltip("Event to send if the data source is already initialized")]
        public FsmEvent alreadyInitializedEvent;

        [RequiredField]
        [Tooltip("Game Object the data source is on")]
        public FsmGameObject dataSourceObject;

        DynamicViewDataSource dataSource;

        public override void Reset()
        {
            initializedEvent = null;
            refreshedEvent = null;
            alreadyInitializedEvent = null;
        }

        public override void OnEnter()
        {
            // Without the component the action finishes at once and subscribes nothing, so the
            // null check in OnExit skips unsubscribing.
            dataSource = dataSourceObject.Value.GetComponent<DynamicViewDataSource>();
            if (dataSource == null)
            {
                Finish();
                return;
            }

            dataSource.dataSourceInitialized += HandleInitialized;
            dataSource.dataSourceRefreshed += HandleRefreshed;

            if (dataSource.IsInitialized())
            {
                this.Fsm.Event(alreadyInitializedEvent);
            }
        }

        public override void OnExit()
        {
            if (dataSource != null)
            {
                dataSource.dataSourceInitialized -= HandleInitialized;
                dataSource.dataSourceRefreshed -= HandleRefreshed;
            }
        }

        private void HandleInitialized(DynamicViewDataSource dataSource)
        {
            this.Fsm.Event(initializedEvent);
        }

        private void HandleRefreshed(DynamicViewDataSource dataSource)
        {
            this.Fsm.Event(refreshedEvent);
        }
    }
}
