using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.AdNetwork;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using CasinoAdNetwork = Wellezo.Casino.AdNetwork.AdNetwork;

namespace Wellezo.Poker.Features.AdNetwork
{
    /// <summary>
    /// Watch-to-earn videos of the ad network (Tapjoy) for the buy page. The levers give the
    /// network's settings, whether the buy page shows its button, the chips a view earns and the
    /// views left today; the server's answers to the view updates keep the views left current.
    /// Listeners hear of ad availability and of videos starting and finishing.
    /// </summary>
    [CasinoFeature(Name)]
    public class AdNetworkFeature : InstantFeature
    {
        public const string Name = "feature.UnifiedClient.AdNetwork";
        public const string Channel = "AdNetwork";

        public const string TapjoyDataLever = "adnetwork.tapjoy";
        public const string BuyPagePlacementLever = "adnetwork.buyPagePlacement";
        public const string ChipsPerViewLever = "adnetwork.chipsPerView";
        public const string RemainingViewsLever = "adnetwork.remainingViews";

        /// <summary>
        /// Key of the views left in the answers to AdNetwork_UpdateViews(PreVideo).
        /// </summary>
        public const string RemainingViewsKey = "remainingViews";

        public event CasinoAdNetwork.AdNetworkAdAvailabilityChangeDelegate OnAdAvailabilityChanged;
        public event CasinoAdNetwork.AdNetworkVideoStartedDelegate OnVideoStarted;
        public event CasinoAdNetwork.AdNetworkVideoFinishedDelegate OnVideoFinished;

        private CasinoAdNetwork adNetwork;

        public AdNetworkFeature() : base()
        {
        }

        public bool shouldShowBuyPagePlacement
        {
            get { return CasinoApp.instance.levers.Get<bool>(BuyPagePlacementLever, false); }
        }

        public long chipsPerView
        {
            get { return CasinoApp.instance.levers.Get<long>(ChipsPerViewLever, 0L); }
        }

        public int remainingViews { get; private set; }

        /// <summary>
        /// False while the network has no video ready, and always without network settings.
        /// </summary>
        public bool IsV4VCVideoAvailable()
        {
            return adNetwork != null && adNetwork.IsV4VCVideoAvailable();
        }

        /// <summary>
        /// Starts the ad network when its settings lever is set; the feature loads either way.
        /// </summary>
        protected override void Init()
        {
            remainingViews = CasinoApp.instance.levers.Get<int>(RemainingViewsLever, 0);

            CheckableDictionary tapjoyData = GetTapjoyData();
            if (adNetwork == null && tapjoyData != null)
            {
                adNetwork = new TapjoyAdNetwork(new TapjoyAdNetworkData(tapjoyData));
                adNetwork.OnAdNetworkAdAvailabilityChanged += HandleAdAvailabilityChanged;
                adNetwork.OnAdNetworkVideoStarted += HandleVideoStarted;
                adNetwork.OnAdNetworkVideoFinished += HandleVideoFinished;
                adNetwork.OnAdNetworkV4VCResult += HandleV4VCResult;
                adNetwork.Initialize();
            }
            else if (tapjoyData == null)
            {
                Singleton<Log>.instance.Channel(Channel, "AdNetworkFeature: no ad network settings in lever={0}", TapjoyDataLever);
            }

            base.Init();
        }

        protected override void Dispose(bool disposing)
        {
            if (adNetwork != null)
            {
                adNetwork.OnAdNetworkAdAvailabilityChanged -= HandleAdAvailabilityChanged;
                adNetwork.OnAdNetworkVideoStarted -= HandleVideoStarted;
                adNetwork.OnAdNetworkVideoFinished -= HandleVideoFinished;
                adNetwork.OnAdNetworkV4VCResult -= HandleV4VCResult;
                adNetwork.Dispose();
                adNetwork = null;
            }

            base.Dispose(disposing);
        }

        private static CheckableDictionary GetTapjoyData()
        {
            object data = CasinoApp.instance.levers.Get<object>(TapjoyDataLever, null);
            CheckableDictionary checkable = data as CheckableDictionary;
            if (checkable != null)
            {
                return checkable;
            }

            Dictionary<string, object> dictionary = data as Dictionary<string, object>;
            return dictionary == null ? null : new CheckableDictionary(dictionary);
        }

        private void HandleAdAvailabilityChanged(bool available, string zoneId)
        {
            if (OnAdAvailabilityChanged != null)
            {
                OnAdAvailabilityChanged(available, zoneId);
            }
        }

        /// <summary>
        /// The server counts the view as soon as the video starts.
        /// </summary>
        private void HandleVideoStarted()
        {
            SendViewUpdate(false);
            if (OnVideoStarted != null)
            {
                OnVideoStarted();
            }
        }

        private void HandleVideoFinished(bool adWasShown)
        {
            if (OnVideoFinished != null)
            {
                OnVideoFinished(adWasShown);
            }
        }

        private void HandleV4VCResult(bool success, string currencyName, int amount)
        {
            if (success)
            {
                SendViewUpdate(true);
            }
        }

        private void SendViewUpdate(bool atVideoFinished)
        {
            AdNetworkVideoWatched request = new AdNetworkVideoWatched(atVideoFinished);
            request.Send(AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty, HandleViewUpdate, HandleViewUpdateFailure);
        }

        private void HandleViewUpdate(AjaxResponse response)
        {
            remainingViews = response.responseData.GetInt(RemainingViewsKey, remainingViews);
            Singleton<Log>.instance.Channel(Channel, "AdNetworkFeature: remainingViews={0}", remainingViews);
        }

        private void HandleViewUpdateFailure(AjaxResponse response)
        {
            Singleton<Log>.instance.Warning("AdNetworkFeature: view update failed, code={0} message={1}", response.code, response.message);
        }
    }
}
