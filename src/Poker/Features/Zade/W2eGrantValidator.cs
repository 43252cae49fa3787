/*
 * Validates watch-to-earn ad credits with the server and grants the chips. A credit raised by
 * Credit.CreditAvailable is sent in a ZadeGrantValidationRequest and recorded in
 * pendingValidations under its impression id until a response comes back. On a Granted response,
 * the amount is added to the local wallet and a banner is shown. The GrantComplete listeners then
 * receive the remaining view count, and the credit is notified, disposed and removed. Failures are
 * tracked and, when the response names the impression id, that credit is disposed without
 * notification. One ZTrack report is built in the constructor and reused by every Track call.
 * Dispose unhooks the static event and cancels outstanding work.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Auth;
using Wellezo.Poker.StatTracking;
using Wellezo.ZAP.Unity;

namespace Wellezo.Poker.Features.Zade
{
	public class W2eGrantValidator : IDisposable
    {
        private const string ChannelName = "ZadeAdManagerChannel";
        private const string ImpressionIdKey = "w2eImpressionId";
        private const string RemainingViewsKey = "zade_w2e_remainingViews";

        private const string GrantStatusKey = "grantStatus";
        private const string GrantAmountKey = "grantAmount";
        private const string GrantAmountLocKey = "grantAmountLoc";

        private const string Granted = "Granted";
        private const string PreviouslyGranted = "PreviouslyGranted";
        private const string Failure = "Failure";

        private const string GrantPrefabName = "W2eGrantedPopup";

        public delegate void OnGrantComplete(int remainingViews);
        /// <summary>
        /// Invoked after each successful validation response, whatever its grant status, with the
        /// remaining view count from the server (0 if absent).
        /// </summary>
        public OnGrantComplete GrantComplete;

        /// <summary>
        /// Keyed by credit impression id. An entry lives from sending the request until a response
        /// for that id arrives or Dispose runs.
        /// </summary>
        private Dictionary<string, W2eValidation> pendingValidations;
        /// <summary>
        /// Built once with fixed counter, kingdom, phylum, family and app-version milestone. Track
        /// only changes class, genus and value before each report.
        /// </summary>
        private ZTrackReport zTrackReport = null;

        public W2eGrantValidator()
        {
            // Credit.CreditAvailable is a static event, so this subscription lasts until Dispose
            // removes it.
            Credit.CreditAvailable += OnCreditAvailable;

			// zTrack
			zTrackReport = new ZTrackReport();
			zTrackReport.Counter(ZTrackConst.Counter.flow);
			zTrackReport.Kingdom(ZTrackConst.Kingdom.credit_available);
			zTrackReport.Phylum(ZTrackConst.Phylum.zade_w2e);
			zTrackReport.Family(ZTrackConst.Family.client);
            zTrackReport.Milestone(ZTrackUtil.AppVersion());

            pendingValidations = new Dictionary<string, W2eValidation>();
        }

		public void Dispose()
        {
            // The static event would otherwise keep this instance alive and keep handling credits.
            Credit.CreditAvailable -= OnCreditAvailable;
            zTrackReport = null;

            foreach (W2eValidation validation in pendingValidations.Values)
            {
                if (validation.request != null)
                    validation.credit.Dispose();
                if (validation.request != null)
                    validation.request.Cancel();
            }
            // Pending credits are dropped without notifying that they were granted.
            pendingValidations.Clear();
        }

        private void DisplayBannerPopup(string localizedText)
        {
            Singleton<Wellezo.Casino.Log>.instance.Channel(ChannelName,"Creating zadeBanner with name={0} to show user recieved a grant", GrantPrefabName);
            // The banner is created asynchronously, and the text is applied in the callback once
            // the prefab exists.
            Singleton<PopupFactory>.instance.CreateBanner(GrantPrefabName, delegate (GameObject popup)
            {
                if (popup == null)
                {
                    Singleton<Wellezo.Casino.Log>.instance.Error("BannerPopup failed to create from prefab={0}. Banner will not show", GrantPrefabName);
                    return;
                }
                Singleton<Wellezo.Casino.Log>.instance.Channel(ChannelName,"Banner is created");

                BannerPopup banner = popup.GetComponent<BannerPopup>();
                if (banner == null)
                {
                    // Without a BannerPopup component, the banner keeps the prefab's own text.
                    Singleton<Wellezo.Casino.Log>.instance.Error(
                        "Missing BannerPopup on the prefab={0}. Will show the default text on the banner",
                        GrantPrefabName);
                    return;
                }

                banner.bodyLabel.text = localizedText;
                Singleton<Wellezo.Casino.Log>.instance.Channel(ChannelName,"Setting the banner text to be={0}", localizedText);
            });
        }

		private void OnCreditAvailable(Credit credit)
        {
            if (credit == null)
            {
                Singleton<Wellezo.Casino.Log>.instance.Warning("OnCreditAvailable recieved a null credit from zade sdk.");
                return;
            }
            Singleton<Wellezo.Casino.Log>.instance.Channel(ChannelName,"Inside OnCreditAvailable with credit impressionId={0}", credit.ImpressionId);

            SendValidationRequest(credit);
        }

        private void SendValidationRequest(Credit credit)
        {
            if (credit == null)
            {
                Singleton<Wellezo.Casino.Log>.instance.Error("SendGrantValidationRequest recieved a null credit. We won't be sending a credit validation request");
                return;
            }

            // A second credit with an impression id that is already pending is logged and ignored;
            // no request is sent for it.
            if (pendingValidations.ContainsKey(credit.ImpressionId))
            {
                Singleton<Wellezo.Casino.Log>.instance.Error("Credit with impressionId={0} already exists in pending credit dictionary", credit.ImpressionId);
                return;
            }

            Singleton<Wellezo.Casino.Log>.instance.Channel(ChannelName,"Adding a credit with impressionId={0} to pending credits dictionary", credit.ImpressionId);
            // The reward claim and provider payload go to the server together with their
            // signatures for validation.
            var request = new ZadeGrantValidationRequest(
                credit.ImpressionId,
                credit.RewardClaim,
                credit.RewardClaimSignature,
                credit.ProviderPayload,
                credit.ProviderPayloadSignature
            );
            // The entry is recorded before sending, so the response callbacks can find it by
            // impression id.
            pendingValidations.Add(credit.ImpressionId, new W2eValidation(credit, request));
            
            request.Send(RequestValidator, RequestSuccess, RequestFailure);
            // Tracks sent_for_validation once the request has been handed to Send.
            Track(ZTrackConst.Genus.sent_for_validation);
        }

        protected bool RequestValidator(AjaxResponse response)
        {
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                Singleton<Wellezo.Casino.Log>.instance.Error("W2eGrantValidator.RequestValidator failed with IsResponseSuccessfulDataNotNullOrEmpty check");
                return false;
            }
            Singleton<Wellezo.Casino.Log>.instance.Channel(ChannelName,"Response data received={0}", response.responseData.ToString());
            string grantStatus = response.responseData.GetString(GrantStatusKey, string.Empty);
            // An empty or missing status, or "Failure", rejects the response. "Granted",
            // "PreviouslyGranted" and any other non-empty status pass.
            if (string.IsNullOrEmpty(grantStatus) || grantStatus == Failure)
            {
                Singleton<Wellezo.Casino.Log>.instance.Error("W2eGrantValidator.RequestValidator failed with grantStatus={0}", grantStatus);
                return false;
            }
            return true;
        }

        protected void RequestFailure(AjaxResponse response)
        {
            // A response with no data cannot name its credit, so only an error is tracked and the
            // pending entry stays.
            if (response == null || response.responseData == null)
            {
                Track(ZTrackConst.Genus.error);
                return;
            }
            string grantStatus = response.responseData.GetString(GrantStatusKey, string.Empty);
            // No status at all is tracked as an error, while a status that is present (such as
            // "Failure") counts as a failure.
            if (string.IsNullOrEmpty(grantStatus))
            {
                Track(ZTrackConst.Genus.error);
            }
            else
            {
                Track(ZTrackConst.Genus.failure);
            }
            
            string impressionId = response.responseData.GetString(ImpressionIdKey, string.Empty);
            // The credit is disposed without being notified as granted. Without an impression id,
            // the entry stays pending until Dispose.
            if (!string.IsNullOrEmpty(impressionId))
            {
                DisposeValidation(impressionId, false);
            }
        }

        protected void RequestSuccess(AjaxResponse response)
        {
            string impressionId = response.responseData.GetString(ImpressionIdKey, string.Empty);
            // Defaults to "Failure" if absent, which matches neither branch below, so no chips are
            // added.
            string grantStatus = response.responseData.GetString(GrantStatusKey, Failure);
            int remainingViews = response.responseData.GetInt(RemainingViewsKey, 0);
            long grantAmount = response.responseData.GetLong(GrantAmountKey, 0);
            string grantAmountLocTxt = response.responseData.GetString(GrantAmountLocKey, string.Empty);

            if (grantStatus == Granted)
            {
                Singleton<Wellezo.Casino.Log>.instance.Channel(ChannelName,"Validation successful for credit object with impressionId={0}", impressionId);
                // Success is tracked with the server's grant amount before the chips are added to
                // the wallet.
                Track(ZTrackConst.Genus.success, grantAmount);
 
                // The banner is shown only if the chips were added to a PokerUserData wallet.
                if (AddGrantAmountToWallet(grantAmount))
                {
                    DisplayBannerPopup(grantAmountLocTxt);
                }
            }
            else if (grantStatus == PreviouslyGranted)
            {
                Singleton<Wellezo.Casino.Log>.instance.Channel(ChannelName,"Credit object with impressionId={0} has already been granted before. Not adding chips to wallet again.", impressionId);
                // The wallet is left unchanged here, so the chips are not added a second time.
                Track(ZTrackConst.Genus.previously_granted);
            }

            // notify remaining w2e views
            if (GrantComplete != null)
            {
                GrantComplete(remainingViews);
            }

            // This runs for every status that reaches this handler, so the credit is notified as
            // granted even for "PreviouslyGranted".
            DisposeValidation(impressionId, true);
        }

        private void DisposeValidation(string impressionId, bool granted)
        {
            Singleton<Wellezo.Casino.Log>.instance.Channel(ChannelName,"Removing credit object from pending credits with impressionId={0}", impressionId);
            // An unknown or empty impression id does nothing beyond the log line above.
            if (!pendingValidations.ContainsKey(impressionId))
                return;

            W2eValidation validation = pendingValidations[impressionId];
            if (granted)
                validation.credit.NotifyGranted();
            validation.credit.Dispose();
            pendingValidations.Remove(impressionId);
        }

        private bool AddGrantAmountToWallet(long chipGrant)
        {
            Wellezo.Casino.Auth.User user = CasinoApp.instance.user;
            if (user == null)
                return false;

            PokerUserData pokerUserData = user.userData as PokerUserData;
            if (pokerUserData == null)
            {
                Singleton<Wellezo.Casino.Log>.instance.Error("Got null PokerUserData in AddGrantAmountToWallet in ZadeAdManager. Won't be able to add grant chips to player wallet");
                return false;
            }
            // Only the local total is raised. For example, 1,000 chips plus a 500 grant gives
            // 1,500.
            pokerUserData.totalChips += chipGrant;
            return true;
        }

        private void Track(ZTrackConst.Genus grantAction, long chipGrant = 0)
        {
            bool success = false;
            // Only these five actions are reported. Any other value is logged as an error and
            // nothing is sent.
            switch (grantAction)
            {
                case ZTrackConst.Genus.success:
                    success = true;
                    break;
                case ZTrackConst.Genus.failure:
                case ZTrackConst.Genus.previously_granted:
                case ZTrackConst.Genus.error:
                case ZTrackConst.Genus.sent_for_validation:
                    break;
                default:
                    Singleton<Wellezo.Casino.Log>.instance.Error("W2eGrantValidator.Track called with an invalid grantAction={0}", grantAction.ToString());
                    return;
            }

            // Class records the user's current total chips at the time of reporting.
            zTrackReport.Class(ZTrackUtil.CurrentTotalChips().ToString());
            zTrackReport.Genus(grantAction.ToString());
            // Only success reports a value, such as "500" for a 500-chip grant. The other actions
            // report a null value.
            zTrackReport.Value(success ? chipGrant.ToString() : null);
            zTrackReport.Report();
        }
    }
}
