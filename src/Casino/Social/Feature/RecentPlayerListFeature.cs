/*
 * Serves two server lists, recently liked and recently played, to any number of registered
 * requesters. Each list has its own handler table, lock, cached response and expiry time. A Get
 * call registers the requester and drops the cache if forced or expired. It then either replays
 * the cached response or sends a request whose success or failure callback passes the data to the
 * handlers. Every registered handler gets each delivery, not just the caller, until it is
 * cancelled. UpdateCurrentRecentList picks the list from currentListType, which the two
 * SetListType methods set.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.Network;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Social.Request;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Social.Feature
{
    [CasinoFeature(RecentPlayerListFeature.Name)]
    public class RecentPlayerListFeature : InstantFeature
    {
        /// <summary>
        /// Key that the CasinoFeature attribute on this class registers the feature under.
        /// </summary>
        public const string Name = "feature.UnifiedClient.RecentPlayerListFeature";
        public const string Channel = "RecentPlayerListFeature";

        /// <summary>
        /// Lever key for the cache lifetime that both lists share; 30 seconds is passed to the
        /// lever lookup as the fallback.
        /// </summary>
        private const string CacheExpirationTimeKey = "feature.UnifiedClient.RecentListsCacheTimeout";
        private const int DefaultCacheExpirationTimeInSeconds = 30;        

        public delegate void LikedListedReceivedHandler(CheckableDictionary data);
        public delegate void PlayedListReceivedHandler(CheckableDictionary data);

        /// <summary>
        /// Keyed by requester object, so each requester holds at most one handler; a null handler
        /// may be stored, and delivery skips it.
        /// </summary>
        Dictionary<object, LikedListedReceivedHandler> likedDataReceivedHandlers;
        Dictionary<object, PlayedListReceivedHandler> playedDataReceivedHandlers;

        /// <summary>
        /// Last successful responses; null means nothing is cached or the cache was dropped, and
        /// the next Get then sends a network request.
        /// </summary>
        AjaxResponse cachedLikeResponse;
        AjaxResponse cachedPlayedResponse;

        /// <summary>
        /// Unix seconds at which the cache becomes stale; these start at zero, so the first Get on
        /// each list always fetches.
        /// </summary>
        private long likedCacheExpirationTimeStamp;
        private long playedCacheExpirationTimeStamp;
        private long cacheExpirationTimeDelayInSeconds;

        public enum ListType
        {
            RecentLikes,
            RecentPlayers
        }
        public ListType currentListType;

        /// <summary>
        /// Guard the handler tables, which are changed by Get and Cancel and walked by the delivery
        /// methods.
        /// </summary>
        private object likedLock = new object();
        private object playedLock = new object();
        
        public bool forceUpdateRecentPlayedList;
        public bool forceUpdateRecentLikedList;        

        public RecentPlayerListFeature() : base()
        {
            this.likedDataReceivedHandlers = new Dictionary<object, LikedListedReceivedHandler>();
            this.playedDataReceivedHandlers = new Dictionary<object, PlayedListReceivedHandler>();
            // Read once here and kept in a field, so this instance's cache lifetime is fixed at
            // construction.
            cacheExpirationTimeDelayInSeconds = CasinoApp.instance.levers.Get<long>(CacheExpirationTimeKey, DefaultCacheExpirationTimeInSeconds);
            forceUpdateRecentLikedList = false;
            forceUpdateRecentPlayedList = false;            
        }
        
        public void SetListTypeAsLiked()
        {
            currentListType = ListType.RecentLikes;
        }
        public void SetListTypeAsPlayed()
        {
            currentListType = ListType.RecentPlayers;
        }
        /// <summary>
        /// Refreshes whichever list currentListType names and registers the requester with a null
        /// callback, so it only gets data if it registered a handler earlier. Returns false only
        /// for a list type outside the two cases.
        /// </summary>
        public bool UpdateCurrentRecentList(object requester, bool forceUpdate)
        {
            switch (currentListType)
            {
                case ListType.RecentLikes:
                    forceUpdateRecentPlayedList = forceUpdate;
                    return GetRecentLikedList(requester, null, forceUpdate);

                case ListType.RecentPlayers:
                    forceUpdateRecentLikedList = forceUpdate;
                    return GetRecentPlayedList(requester, null, forceUpdate);
            }
            return false;
        }

        #region Recent Like List Request

        public bool GetRecentLikedList(object requester, LikedListedReceivedHandler callback)
        {
            return GetRecentLikedList(requester, callback, false);
        }

        /// <summary>
        /// Registration is first-wins: if the requester is already present, its original callback
        /// stays and this one is ignored. A null requester throws, because Dictionary rejects null
        /// keys. Always returns true; data arrives through the handlers, and arrives synchronously
        /// when the cache is fresh.
        /// </summary>
        public bool GetRecentLikedList(object requester, LikedListedReceivedHandler callback, bool forceRefresh)
        {
            lock (likedLock)
            {
                if (!this.likedDataReceivedHandlers.ContainsKey(requester))
                {
                    this.likedDataReceivedHandlers.Add(requester, callback);
                }
            }
            long now = (DateTime.Now).ToUnixTimeInSeconds();
            // Example: with a 30 second lifetime and a success at 1000, calls up to 1029 replay
            // the cache and a call at 1030 fetches again.
            if (forceRefresh || now >= likedCacheExpirationTimeStamp)
            {
                cachedLikeResponse = null;
            }

            if (cachedLikeResponse != null)
            {
                // The cached data goes to every registered handler, not only this requester.
                OnRecentLikedResponseReceived(cachedLikeResponse.responseData);
                return true;
            }
            // Until a response arrives the cache stays null, so each Get made in that window sends
            // its own request.
            new GetRecentLikedListRequest().Send(null, OnRecentLikedRequestSuccess, this.OnRecentLikedRequestFailure);
            return true;

        }

        /// <summary>
        /// Returns false if the requester was never registered; once removed, it gets no further
        /// deliveries, including replies to requests already sent.
        /// </summary>
        public bool CancelRecentLikedRequest(object requester)
        {
            if (!this.likedDataReceivedHandlers.ContainsKey(requester))
            {
                return false;
            }
            lock (likedLock)
            {
                this.likedDataReceivedHandlers.Remove(requester);
            }
            return true;
        }

        /// <summary>
        /// Expiry is stamped from the time the response arrives, and the response is cached before
        /// the handlers are notified.
        /// </summary>
        private void OnRecentLikedRequestSuccess(AjaxResponse response)
        {
            long now = (DateTime.Now).ToUnixTimeInSeconds();
            likedCacheExpirationTimeStamp = now + cacheExpirationTimeDelayInSeconds;
            cachedLikeResponse = response;
            OnRecentLikedResponseReceived(response.responseData);
            if (forceUpdateRecentLikedList)
            {
                forceUpdateRecentLikedList = false;
            }
        }

        /// <summary>
        /// Handlers are still called, with an empty dictionary, so they are not left waiting; the
        /// cache and expiry stay as they were, so the next Get sends again.
        /// </summary>
        private void OnRecentLikedRequestFailure(AjaxResponse response)
        {
            Log.instance.Error("RecentPlayerListFeature: OnRecentLikedRequest failed.");
            OnRecentLikedResponseReceived(new CheckableDictionary());
        }

        /// <summary>
        /// Handlers run while likedLock is held, each with the same dictionary instance.
        /// </summary>
        private void OnRecentLikedResponseReceived(CheckableDictionary responseData)
        {            
            lock(likedLock)
            {
                CheckableDictionary data = responseData;           
                foreach (var receivedHandler in this.likedDataReceivedHandlers.Values)
                {
                    if (receivedHandler != null)
                    {                        
                        receivedHandler(data);
                    }
                }
            }
        }
        #endregion

        #region Recent Played List Request
        
        public bool GetRecentPlayedList(object requester, PlayedListReceivedHandler callback)
        {
            return GetRecentPlayedList(requester, callback, false);
        }

        /// <summary>
        /// Same rules as GetRecentLikedList, using playedLock, playedDataReceivedHandlers and the
        /// played cache fields.
        /// </summary>
        public bool GetRecentPlayedList(object requester, PlayedListReceivedHandler callback, bool forceRefresh)
        {
            lock (playedLock)
            {
                if (!this.playedDataReceivedHandlers.ContainsKey(requester))
                {
                    this.playedDataReceivedHandlers.Add(requester, callback);
                }
            }
            long now = (DateTime.Now).ToUnixTimeInSeconds();
            if (forceRefresh || now >= playedCacheExpirationTimeStamp)
            {
                cachedPlayedResponse = null;
            }

            if (cachedPlayedResponse != null)
            {
                OnRecentPlayedResponseReceived(cachedPlayedResponse.responseData);
                return true;
            }
            new GetRecentPlayedListRequest().Send(null, OnRecentPlayedRequestSuccess, this.OnRecentPlayedRequestFailure);
            return true;
        }


        public bool CancelRecentPlayedRequest(object requester)
        {
            if (!this.playedDataReceivedHandlers.ContainsKey(requester))
            {
                return false;
            }
            lock (playedLock)
            {
                this.playedDataReceivedHandlers.Remove(requester);
            }
            return true;
        }

        private void OnRecentPlayedRequestSuccess(AjaxResponse response)
        {
            long now = (DateTime.Now).ToUnixTimeInSeconds();
            // Same expiry arithmetic as the liked list, using the shared lifetime.
            playedCacheExpirationTimeStamp = now + cacheExpirationTimeDelayInSeconds;
            cachedPlayedResponse = response;
            OnRecentPlayedResponseReceived(response.responseData);
            if (forceUpdateRecentPlayedList)
            {
                forceUpdateRecentPlayedList = false;
            }
        }

        private void OnRecentPlayedRequestFailure(AjaxResponse response)
        {
            Log.instance.Error("RecentPlayerListFeature: OnRecentPlayedRequest failed.");
            // As on the liked side, an empty dictionary tells handlers the fetch ended without
            // data.
            OnRecentPlayedResponseReceived(new CheckableDictionary());   
        }

        private void OnRecentPlayedResponseReceived(CheckableDictionary responseData)
        {
            lock (playedLock)
            {
                CheckableDictionary data = responseData;

                foreach (var receivedHandler in this.playedDataReceivedHandlers.Values)
                {
                    if (receivedHandler != null)
                    {
                        receivedHandler(data);
                    }
                }
            }
        }
        #endregion
    }
}
