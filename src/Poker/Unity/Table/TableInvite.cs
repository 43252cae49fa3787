using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Requests;
using Wellezo.Poker.Unity.UserList;

namespace Wellezo.Poker.Unity.Table
{
    /// <summary>
    /// Use the DynamicTable, DynamicTableSource, and TableInvite script to provide a list of friends that the user
    /// can invite to the current table.
    /// </summary>
    public class TableInvite : Wellezo.Casino.Unity.Behavior
    {
        /// <summary>
        /// The data source feeding the table with friends, sent down by ep from facebook.
        /// </summary>
        public UserListDataSource userListDataSource;

        /// <summary>
        /// Awake asserts the data source before this subscription runs. OnDestroy removes it again.
        /// </summary>
        public void Start()
        {
            this.userListDataSource.usersSelected += UserSelected;
        }

        public void Awake()
        {
            TableInvite.AssertTrue(null != userListDataSource, "this.userListDataSource was null", "table", "DynamicTable");
        }

        public void OnDestroy()
        {
            this.userListDataSource.usersSelected -= UserSelected;
        }

        /// <summary>
        /// The list of Z ids selected by the user.
        /// </summary>
        string[] zids = new string[0];

        /// <summary>
        /// A null selection empties the list. HashSet.CopyTo gives a snapshot, so later changes to
        /// the set do not reach zids, and the order is whatever the set enumerates.
        /// </summary>
        private void UserSelected(HashSet<string> selectedZids)
        {
            if (null == selectedZids)
            {
                this.zids = new string[0];
                return;
            }

            this.zids = new string[selectedZids.Count];
            selectedZids.CopyTo(this.zids);
        }
        
        /// <summary>
        /// Bridge friends to table and send the TableInviteRequest to the server.
        /// </summary>
        public void InviteButtonPressed()
        {
            FriendListFeature friendFeature = CasinoApp.instance.features.GetCached<FriendListFeature>("FriendList");
            if (friendFeature == null)
            {
                Log.instance.Warning("FriendList feature not found in InviteButtonPressed in TableInvite");
                return;
            }
            
            Dictionary<string, FriendContainer> friendDictionary = friendFeature.friends;
            if (friendDictionary == null)
            {
                Log.instance.Warning("FriendList feature returned null friends list");
                return;
            }

            // Only ids found in the friends dictionary with base friend data are sent, converted
            // to snid/uid strings. Unknown ids are dropped without a message.
            List<string> rawZids = new List<string>();
            for (int i = 0; i < this.zids.Length; ++i)
            {
                if (friendDictionary.ContainsKey(this.zids[i]))
                {
                    if (friendDictionary[this.zids[i]] != null)
                    {
                        FriendContainer container = friendDictionary[this.zids[i]];
                        if (container != null)
                        {
                            BaseFriendListData base_friend_data = friendDictionary[this.zids[i]].baseFriendData;
                            if (base_friend_data != null)
                            {
                                string rawZid = Wellezo.Casino.Auth.SnidUid.CreateTrueSnidUidString(base_friend_data.Snid, base_friend_data.Uid); 
                                rawZids.Add(rawZid);
                            }
                        }
                    }
                }
            }

            // No request is sent when nothing resolved, for example with an empty selection.
            if (rawZids.Count > 0)
            {
                TableInviteRequest request = new TableInviteRequest(rawZids.ToArray());
                request.Send();
            }
        }
    }
}
