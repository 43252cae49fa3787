/*
 * Asks whether the player enjoys the game and acts on the answer. A yes opens the review popup
 * through the popup factory and, once it has loaded, hands it this popup's trigger id and the
 * rate-the-app popup id read from the message payload. A no opens the feedback popup and registers
 * both this popup and the rate-the-app popup as accepted. Each view, close and answer is reported
 * as a tracking event, and either answer dismisses this popup.
 */
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Messaging;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Message;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups
{
	public class EnjoyPokerPopup : Popup, IDelayDisplayRegistration, IMessageInitializable
	{
		private const string PopupPayloadKey = "payload";
		private const string RateAppPopupIdKey = "rateAppPopupId";

		/// <summary>
		/// Both ids come from SetPopupId and SetTriggerId and stay zero if those are never called.
		/// </summary>
		private int popupId = 0;
		private int triggerId = 0;

		/// <summary>
		/// Set only after InitializeFromData reads the id, so a loaded review popup is never given
		/// an id that was not read.
		/// </summary>
		private bool hasRateTheAppPopupId = false;
		private int rateAppPopupId = 0;

		[SerializeField]
		[RequireField]
		private string positiveFeedbackPopup = "RateAppReviewPopup";

		[SerializeField]
		[RequireField]
		private string negativeFeedbackPopup = "FeedbackPopup";

		public override void OnDestroy()
		{
			// Calls RemoveLoadingPopup for the review popup, whose load callback is a method of
			// this object.
			Singleton<PopupFactory>.instance.RemoveLoadingPopup(positiveFeedbackPopup);
			base.OnDestroy();
		}

		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			ZTrackReport ztrackPopupView = new ZTrackReport();

			ztrackPopupView.Counter(ZTrackConst.Counter.flow)
			               .Kingdom(ZTrackConst.Kingdom.popup_dialog)
			               .Phylum(ZTrackConst.Phylum.rtl)
			               .Class(ZTrackConst.Class.having_fun)
			               .Genus(ZTrackConst.Genus.view)
			               .Report();

			return PopupDisplayedEventArgs.EmptyInstance;
		}

		protected override PopupDismissedEventArgs OnDismissed()
		{
			return PopupDismissedEventArgs.EmptyInstance;
		}

		/// <summary>
		/// The back button counts as a cancel, so it sends the close event too.
		/// </summary>
		public override void BackButtonPressed()
		{
			this.OnCancel();
		}

		public bool InitializeFromData(CheckableDictionary data)
		{
			JSONDictionary payload = data.GetDictionaryCheckable<JSONDictionary>(PopupPayloadKey);

			// An empty payload fails initialization before the id is read; a missing id in a
			// non-empty payload is left to GetIntStrict.
			if (payload.Count == 0)
			{
				Singleton<Log>.instance.Error("EnjoyPokerPopup.InitializeFromData: empty payload blob!");
				return false;
			}

			rateAppPopupId = payload.GetIntStrict(RateAppPopupIdKey);
			hasRateTheAppPopupId = true;

			return true;
		}

		public void OnCancel()
		{			
			ZTrackReport ztrack = new ZTrackReport();
			ztrack.Counter(ZTrackConst.Counter.flow)
			      .Kingdom(ZTrackConst.Kingdom.popup_dialog)
			      .Phylum(ZTrackConst.Phylum.rtl)
			      .Class(ZTrackConst.Class.having_fun)
			      .Genus(ZTrackConst.Genus.close)
			      .Report();

			Dismiss();
		}

		public void OnEnjoyPlayingPoker()
		{
			// The review popup loads asynchronously; OnRateTheAppPopupLoaded passes the ids to it
			// once it exists.
			Singleton<PopupFactory>.instance.CreatePopupWithLoadingOverlay(positiveFeedbackPopup, OnRateTheAppPopupLoaded, false);
			
			ZTrackReport ztrackFirstPopupInteraction = new ZTrackReport();

			ztrackFirstPopupInteraction.Counter(ZTrackConst.Counter.flow)
			                            .Kingdom(ZTrackConst.Kingdom.popup_dialog)
			                            .Phylum(ZTrackConst.Phylum.rtl)
			                            .Class(ZTrackConst.Class.having_fun)
			                            .Family(ZTrackConst.Family.yes)
			                            .Genus(ZTrackConst.Genus.click)
			                            .Report();

			RegisterPopupDisplayedRequest request = new RegisterPopupDisplayedRequest(popupId, triggerId, RegisterPopupDisplayedRequest.CallbackAction.Accepted);
			request.Send();

			Dismiss();
		}

		public void OnDislikePlayingPoker()
		{
			Singleton<PopupFactory>.instance.CreatePopupWithLoadingOverlay(negativeFeedbackPopup, null, false);
			
			ZTrackReport ztrackFirstPopupInteraction = new ZTrackReport();

			ztrackFirstPopupInteraction.Counter(ZTrackConst.Counter.flow)
			                            .Kingdom(ZTrackConst.Kingdom.popup_dialog)
			                            .Phylum(ZTrackConst.Phylum.rtl)
			                            .Class(ZTrackConst.Class.having_fun)
			                            .Family(ZTrackConst.Family.no)
			                            .Genus(ZTrackConst.Genus.click)
			                            .Report();

			RegisterPopupDisplayedRequest thisPopupRequest = new RegisterPopupDisplayedRequest(popupId, triggerId, RegisterPopupDisplayedRequest.CallbackAction.Accepted);
			thisPopupRequest.Send();

			// Also registers the rate-the-app popup id as accepted, with this popup's trigger id,
			// although that popup is not opened on this path.
			RegisterPopupDisplayedRequest ratePopupRequest = new RegisterPopupDisplayedRequest(rateAppPopupId, triggerId, RegisterPopupDisplayedRequest.CallbackAction.Accepted);
			ratePopupRequest.Send();
						
			Dismiss();
		}

		/// <summary>
		/// Each failed check logs an error and leaves the loaded popup without ids.
		/// </summary>
		private void OnRateTheAppPopupLoaded(GameObject popup)
		{
			if (popup == null)
			{
				Singleton<Log>.instance.Error("EnjoyPokerPopup.OnRateTheAppPopupLoaded: invalid popup object");
				return;
			}

			IDelayDisplayRegistration registration = popup.GetComponent<IDelayDisplayRegistration>();
			if (registration == null)
			{
				Singleton<Log>.instance.Error("EnjoyPokerPopup.OnRateTheAppPopupLoaded: invalid popup component");
				return;
			}

			if (!hasRateTheAppPopupId)
			{
				Singleton<Log>.instance.Error("EnjoyPokerPopup.OnRateTheAppPopupLoaded: invalid rate the app popup id");
				return;
			}

			registration.SetPopupId(rateAppPopupId);
			registration.SetTriggerId(triggerId);
		}

		/// <summary>
		/// Called through IDelayDisplayRegistration, the same interface this class uses to pass ids
		/// to the review popup.
		/// </summary>
		public void SetPopupId(int popupId)
		{
			this.popupId = popupId;
		}

		public void SetTriggerId(int triggerId)
		{
			this.triggerId = triggerId;
		}
	}
}
