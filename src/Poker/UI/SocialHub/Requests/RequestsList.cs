/*
 * Relays refreshes of the buddy request data source to a set of PlayMaker state machines by
 * sending each one the OnDataSourceRefreshed event. It subscribes in Start and unsubscribes in
 * OnDestroy, relying on Awake's assertion that the data source is assigned.
 */
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Buddies;

namespace Wellezo.Poker.UI.SocialHub.Requests
{
    public class RequestsList : Behavior
    {
        private const string FsmEventDataSourceRefreshed = "OnDataSourceRefreshed";

        [SerializeField]
        private BuddyRequestDataSource buddyRequestDataSource;

        [SerializeField]
        private PlayMakerFSM[] dataSourceSubscribers;

        #region Unity
        private void Awake()
        {
            AssertTrue(buddyRequestDataSource != null, "Buddy requests data source is null");
        }
        
        private void Start()
        {
            buddyRequestDataSource.dataSourceRefreshed += OnDataSourceRefreshed;
        }

        private void OnDestroy()
        {
            buddyRequestDataSource.dataSourceRefreshed -= OnDataSourceRefreshed;
        }
        #endregion

        /// <summary>
        /// Null entries in the subscriber array are skipped, so one removed state machine does not
        /// stop the rest from receiving the event.
        /// </summary>
        private void OnDataSourceRefreshed(DynamicViewDataSource dataSource)
        {
            for (int index = 0, count = dataSourceSubscribers.Length; index < count; index++)
            {
                if (dataSourceSubscribers[index] == null)
                {
                    continue;
                }
                dataSourceSubscribers[index].SendEvent(FsmEventDataSourceRefreshed);
            }
        }
    }
}
