/*
 * Forwards each refresh of a dynamic view data source to PlayMaker state machines as the
 * OnDataSourceRefreshed event. Its members are protected so subclasses can supply their own data
 * source or reaction.
 */
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;

namespace Wellezo.Poker.UI.SocialHub
{
    public class SocialHubPlayerList : Behavior
    {
        protected const string FsmEventDataSourceRefreshed = "OnDataSourceRefreshed";

        [SerializeField]
        protected DynamicViewDataSource dataSource;

        [SerializeField]
        protected PlayMakerFSM[] dataSourceSubscribers;

        #region Unity
        protected void Awake()
        {
            AssertTrue(dataSource != null, "SocialHubPlayerList dataSource is null");
        }

        protected void Start()
        {
            dataSource.dataSourceRefreshed += OnDataSourceRefreshed;
        }

        protected void OnDestroy()
        {
            dataSource.dataSourceRefreshed -= OnDataSourceRefreshed;
        }
        #endregion

        /// <summary>
        /// Virtual so subclasses can change the reaction to a refresh. Null subscriber entries are
        /// skipped.
        /// </summary>
        protected virtual void OnDataSourceRefreshed(DynamicViewDataSource dataSource)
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
