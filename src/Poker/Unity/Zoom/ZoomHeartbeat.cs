/*
 * Sends a Zoom heartbeat right away and then repeats it at a delay set by a lever, for as long as
 * a PokerZoomFeature is held. The feature is requested on Start and requested again each time
 * features are refreshed. Each retrieval restarts the heartbeat loop, so a heartbeat goes out
 * immediately. OnDestroy cancels the request, stops listening for refreshes and stops the loop.
 */
using System.Collections;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Zoom;

namespace Wellezo.Poker.Unity.Zoom
{
    public class ZoomHeartbeat : Behavior
    {
        private PokerZoomFeature zoomFeature;
        private float heartBeatDelay;
        private ICancelable pokerZoomFeatureRequest = EmptyCancelable.Instance;

        public void Start()
        {
            // The delay is in seconds and defaults to 60 when the lever is missing.
            this.heartBeatDelay = CasinoApp.instance.levers.Get<float>("feature.UnifiedClient.ZoomHeartbeat", 60.0f);

            this.pokerZoomFeatureRequest = CasinoApp.instance.features.Request<PokerZoomFeature>(OnZoomFeatureRetrieved, false);
            CasinoApp.instance.features.FeaturesRefreshed -= OnRefreshZoom;
            CasinoApp.instance.features.FeaturesRefreshed += OnRefreshZoom;
        }

        public void OnDestroy()
        {
            this.pokerZoomFeatureRequest.Cancel();
            CasinoApp.instance.features.FeaturesRefreshed -= OnRefreshZoom;
            this.StopAllCoroutines();
        }

        private void OnZoomFeatureRetrieved(PokerZoomFeature zoomFeature)
        {
            this.zoomFeature = zoomFeature;

            // This stops every coroutine on this component, so only one heartbeat loop runs after
            // each retrieval.
            this.StopAllCoroutines();
            StartCoroutine(SendHeartbeatRequests());
        }

        private void OnRefreshZoom(FeatureRefreshReason reason)
        {
            // Any request still pending is cancelled first, so only the newest request can deliver
            // the feature.
            this.pokerZoomFeatureRequest.Cancel();
            this.pokerZoomFeatureRequest = CasinoApp.instance.features.Request<PokerZoomFeature>(OnZoomFeatureRetrieved, false);
        }

        private IEnumerator SendHeartbeatRequests()
        {
            // The loop runs while a feature is held. Each pass sends a heartbeat before it waits.
            while (this.zoomFeature != null)
            {
                this.zoomFeature.SendHeartbeatRequest();
                yield return new WaitForSeconds(this.heartBeatDelay);
            }
        }
    }
}
