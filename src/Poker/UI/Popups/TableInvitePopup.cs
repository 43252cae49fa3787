/*
 * Shows a single-button invite popup at a poker table and reports social tracking counters for its
 * view and for the invite press. Both paths build the counter from the friend count and the
 * table's big blind, taken from cached features. When either value is unavailable, they call the
 * failure reporter instead of appending a counter. The friend list is requested when the popup
 * starts. A failed request is routed into the same handler with null, so it always ends in a
 * failure report.
 */
using UnityEngine;
using Wellezo.Casino.Unity.Localization;
using Wellezo.Poker;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Social;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.UI.Popups {
    public class TableInvitePopup : OneButtonPopup {
        /// <summary>
        /// Starts as a no-op cancelable, so OnClose can cancel it even if no request was issued.
        /// </summary>
        private ICancelable friendListFeatureRequest = EmptyCancelable.Instance;

        public override void Start() {
            base.Start();

            this.friendListFeatureRequest = PokerApp.instance.features.Request<FriendListFeature>(OnFriendListRetrieved, OnFriendListFailed, false);
        }

        /// <summary>
        /// Runs once the friend list request completes, or from the failure callback with null, and
        /// sends the single view event for the popup.
        /// </summary>
        private void OnFriendListRetrieved(FriendListFeature friendList) {
            bool featuresNotCached = false;

            string friendCount = null;
            string bigBlind = null;

            FriendListFeature friendListFeature = friendList;
            // The table feature is only read from the cache, so an uncached table makes the view
            // count as failed even when the friend list arrived.
            PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");

            if(friendListFeature == null){
                featuresNotCached = true;
            } else {
                friendCount = friendListFeature.numFriends.ToString();
            }

            if(tableFeature == null){
                featuresNotCached = true;
            } else {
                bigBlind = tableFeature.table.config.bigBlind.ToString();
            }

            // Any missing value sends the failure report with nulls in the missing positions. For
            // example, no table feature gives a null big blind but still passes the friend count.
            if(featuresNotCached) {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(
                    ZTrackConst.Counter.social, 
                    friendCount, 
                    ZTrackConst.Kingdom.table_invite, 
                    ZTrackConst.Phylum.holdem, 
                    bigBlind, 
                    ZTrackConst.Family.mfs, 
                    ZTrackConst.Genus.view);
            } else {
                ZTrackPhpWrapper.instance.AppendCounter(
                    ZTrackConst.Counter.social, 
                    friendCount, 
                    ZTrackConst.Kingdom.table_invite, 
                    ZTrackConst.Phylum.holdem, 
                    bigBlind, 
                    ZTrackConst.Family.mfs, 
                    ZTrackConst.Genus.view);
            }
        }

        /// <summary>
        /// Unlike the view path, this reads the friend list from the cache instead of the request
        /// result, and sends a click event before dismissing.
        /// </summary>
        public void InviteButtonPressed() {
            bool featuresNotCached = false;

            string friendCount = null;
            string bigBlind = null;

            FriendListFeature friendListFeature = PokerApp.instance.features.GetCached<FriendListFeature>("FriendList");
            PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");

            if(friendListFeature == null){
                featuresNotCached = true;
            } else {
                friendCount = friendListFeature.numFriends.ToString();
            }

            if(tableFeature == null){
                featuresNotCached = true;
            } else {
                bigBlind = tableFeature.table.config.bigBlind.ToString();
            }

            if(featuresNotCached) {
                // The failure report uses a different family and genus than the successful click
                // counter, so the two outcomes are reported under distinct values.
                ZTrackPhpWrapper.FailedToMakeZTrackCall(ZTrackConst.Counter.social, friendCount, ZTrackConst.Kingdom.table_invite, ZTrackConst.Phylum.invite, bigBlind, ZTrackConst.Family.invite_pn, ZTrackConst.Genus.invite);
            } else {
                ZTrackPhpWrapper.instance.AppendCounter(ZTrackConst.Counter.social, friendCount, ZTrackConst.Kingdom.table_invite, ZTrackConst.Phylum.invite, bigBlind, ZTrackConst.Family.button_table, ZTrackConst.Genus.click);
            }

            // Dismisses whether or not tracking succeeded.
            Dismiss();
        }

        private void OnFriendListFailed() {
            // Passing null makes the shared handler take its failure branch, so a failed request
            // still produces a view-failure report.
            this.OnFriendListRetrieved(null);
        }

        public void OnClose() {
            this.friendListFeatureRequest.Cancel();
            Dismiss();
        }
    }
}
