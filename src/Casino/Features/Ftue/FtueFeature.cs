using System.Collections.Generic;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Features.Ftue
{
    /// <summary>
    /// The player's first-time experience: which introductions (FTUE keys) they have already
    /// seen, as the server keeps them ("ftue": key to seen). Marking a key seen counts at once and
    /// is sent to the server; when the last unseen key is marked the whole FTUE is done and
    /// ftueCompleted is raised. The server marks some keys itself (the Hold'em card's after a
    /// hand), so while the FTUE is unfinished the data is fetched again on each return to the
    /// lobby, and ftueCompleted is raised as well when that data turns complete.
    /// </summary>
    [CasinoFeature(FeatureName)]
    public class FtueFeature : AjaxFeature
    {
        public const string FeatureName = "feature.UnifiedClient.FtueFeature";
        public const string Channel = "Ftue";

        public const string FtueKey = "ftue";
        public const string HoldemCardKey = "holdemCard";

        public delegate void FtueCompletedHandler();

        public event FtueCompletedHandler ftueCompleted;

        private readonly Dictionary<string, bool> seenKeys = new Dictionary<string, bool>();

        /// <summary>
        /// Set by each answer until the next screen load: data that came while the lobby loaded
        /// (the first load, requested by the lobby itself) is not fetched again as it finishes.
        /// </summary>
        private bool fetchedDuringScreenLoad;

        protected override void Init()
        {
            // Init runs again when the feature is requested while not initialized; removing
            // first keeps one handler.
            if (ScreenManager.IsInstanceValid())
            {
                ScreenManager.instance.onScreenLoaded -= OnScreenLoaded;
                ScreenManager.instance.onScreenLoaded += OnScreenLoaded;
            }

            base.Init();
        }

        protected override void Dispose(bool disposing)
        {
            if (ScreenManager.IsInstanceValid())
            {
                ScreenManager.instance.onScreenLoaded -= OnScreenLoaded;
            }

            base.Dispose(disposing);
        }

        protected override AjaxRequest GetRequest()
        {
            return new FtueRequest(FtueRequest.GetAction);
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            return AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response)
                && response.responseData.GetDictionaryCheckable<CheckableDictionary>(FtueKey) != null;
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            // Nothing loaded yet counts as complete, so only data fetched again that finds the
            // last introduction done raises ftueCompleted.
            bool wasComplete = IsFtueComplete();
            seenKeys.Clear();
            CheckableDictionary ftue = response.responseData.GetDictionaryCheckable<CheckableDictionary>(FtueKey);
            foreach (string key in ftue.keys)
            {
                seenKeys[key] = ftue.GetBool(key, false);
            }
            fetchedDuringScreenLoad = true;
            FinishInitialization(true);

            if (!wasComplete && IsFtueComplete() && ftueCompleted != null)
            {
                ftueCompleted();
            }
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            Log.instance.Error("FtueError: Feature={0} failed to load, code={1}", FeatureName, response.code);
            FinishInitialization(false);
        }

        public bool IsFtueKeySeen(string ftueKey)
        {
            bool seen;
            return seenKeys.TryGetValue(ftueKey, out seen) && seen;
        }

        /// <summary>
        /// The hold'em lobby card introduction, after which the other cards are shown.
        /// </summary>
        public bool isHoldemCardFtueDone()
        {
            return IsFtueKeySeen(HoldemCardKey);
        }

        public bool IsFtueComplete()
        {
            foreach (bool seen in seenKeys.Values)
            {
                if (!seen)
                {
                    return false;
                }
            }
            return true;
        }

        public void MarkFtueKeySeen(string ftueKey)
        {
            if (string.IsNullOrEmpty(ftueKey) || IsFtueKeySeen(ftueKey))
            {
                return;
            }

            bool wasComplete = IsFtueComplete();
            seenKeys[ftueKey] = true;

            FtueRequest request = new FtueRequest(FtueRequest.MarkSeenAction);
            request.SetFtueKey(ftueKey);
            request.Send();
            Log.instance.Channel(Channel, "Marked ftueKey={0} seen", ftueKey);

            if (!wasComplete && IsFtueComplete() && ftueCompleted != null)
            {
                ftueCompleted();
            }
        }

        private void OnScreenLoaded(string screenName, bool loadSuccess)
        {
            if (isInitialized && !fetchedDuringScreenLoad && !IsFtueComplete() && ScreenManager.instance.AtLobbyScreen())
            {
                RefreshFeature();
            }
            fetchedDuringScreenLoad = false;
        }

        private class FtueRequest : AjaxRequest
        {
            public const string GetAction = "Ftue_GetFtueData";
            public const string MarkSeenAction = "Ftue_MarkSeenFtueKey";

            public FtueRequest(string action) : base(action)
            {
            }

            public void SetFtueKey(string ftueKey)
            {
                AddParameter("ftueKey", ftueKey);
            }
        }
    }
}
