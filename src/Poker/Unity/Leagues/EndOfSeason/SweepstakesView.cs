/*
 * Fills the end-of-season sweepstakes panel from the leagues feature and sends opt-in or opt-out
 * requests. Start asserts that every inspector reference is set, then requests the feature. The
 * feature callback records the season id, fills the labels and pushes button texts into the
 * PlayMaker FSM. Both opt methods refuse to run until that callback has set didLoadFeature.
 * OnDestroy cancels the pending feature request.
 */
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker.Features.Leagues;
using Wellezo.Poker.Unity;
using Wellezo.Casino.Unity.UI.DynamicTable;

namespace Wellezo.Poker.Unity.Leagues.EndOfSeason
{
	public class SweepstakesView : Behavior
	{
		/// <summary>
		/// These three keys name FSM string variables that receive button texts. UpdateButtonText
		/// is the event sent to the FSM after they are written.
		/// </summary>
		private const string EnterSweepstakesButtonTextKey = "enterSweepstakesButtonText";
		private const string SubmitEmailButtonTextKey = "submitEmailButtonText";
		private const string DoneButtonTextKey = "doneButtonText";
		private const string UpdateButtonTextEvent = "UpdateButtonText";
		public UIInput emailEntryField;
		/// <summary>
		/// Copied from seasonPerformanceId in the feature callback. It stays 0 until then, which is
		/// why both opt methods check didLoadFeature first.
		/// </summary>
		private int seasonIdForSweepstakes;

		public UILabel headerLabel;
		public UILabel subHeaderLabel;
		public UILabel entryPointLabel;
		public UILabel emailHeaderLabel;
		public UILabel emailConfirmationHeaderLabel;
		public UILabel emailConfirmationMessageLabel;
		public UILabel finePrintLabel;
		public PlayMakerFSM fsm;

		private bool didLoadFeature;

		private ICancelable leaguesFeatureRequest = EmptyCancelable.Instance;




		private void Start()
		{
			AssertTrue(this.emailEntryField != null, "this.emailEntryField was null", "Sweepstakes");
			AssertTrue(finePrintLabel != null, "Eos:SweepstakesView Fine Print Label Not Set", "Sweepstakes");
			AssertTrue(headerLabel != null, "Eos:SweepstakesView Header Label Not Set", "Sweepstakes");
			AssertTrue(subHeaderLabel != null, "Eos:SweepstakesView Sub Header Label Not Set", "Sweepstakes");
			AssertTrue(entryPointLabel != null, "Eos:SweepstakesView Entry Point Label Not Set", "Sweepstakes");
			AssertTrue(emailHeaderLabel != null, "Eos:SweepstakesView Email Header Label Not Set", "Sweepstakes");
			AssertTrue(emailConfirmationHeaderLabel != null, "Eos:SweepstakesView Email Confirmation Header Label Not Set", "Sweepstakes");
			AssertTrue(emailConfirmationMessageLabel != null, "Eos:SweepstakesView Email Confirmation Message Label Not Set", "Sweepstakes");
			AssertTrue(fsm != null, "Eos:SweepstakesView fsm is not Set", "Sweepstakes");
			
			leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesFeature>(OnLeaguesFeatureInitialized, false);
		}

		private void OnDestroy()
		{
			leaguesFeatureRequest.Cancel();
		}

		public void OptInToSweepstakes()
		{
			if (!didLoadFeature)
			{
				Log.instance.Error("SweepstakesView: Trying to opt in to sweepstakes without a loaded leagues feature");
				return;
			}
			// Opt-in sends the email exactly as typed in the input field. Opt-out sends an empty
			// string in its place.
			SweepstakesOptInOutRequest request = new SweepstakesOptInOutRequest(true, seasonIdForSweepstakes, emailEntryField.value);
			// The response goes to ValidateSweepstakesResponse, which returns true for every
			// response without reading it.
			request.Send(ValidateSweepstakesResponse, null, null);
		}
		
		public void OptOutOfSweepstakes()
		{
			if (!didLoadFeature)
			{
				Log.instance.Error("SweepstakesView: Trying to opt out of sweepstakes without a loaded leagues feature");
				return;
			}
			SweepstakesOptInOutRequest request = new SweepstakesOptInOutRequest(false, seasonIdForSweepstakes, string.Empty);
			request.Send(ValidateSweepstakesResponse, null, null);
		}

		private bool ValidateSweepstakesResponse(AjaxResponse response)
		{
			return true;
		}

		private void OnLeaguesFeatureInitialized(LeaguesFeature leaguesFeature)
		{
			didLoadFeature = true;
			seasonIdForSweepstakes = leaguesFeature.seasonPerformanceId;
			// The fine print is looked up by the season id as a string. A missing entry yields an
			// empty string, so the label is cleared rather than left with its prefab text.
			finePrintLabel.text = leaguesFeature.legalFinePrintBySeasonId.GetString(seasonIdForSweepstakes.ToString(), string.Empty);
			
			SweepstakesEosTexts sweepstakesEosTexts = leaguesFeature.sweepstakesEosTexts;
			// When the texts are null, the headers, messages and button texts keep whatever the
			// prefab holds. Only didLoadFeature, the season id and the fine print have been set by
			// this point.
			if (sweepstakesEosTexts != null)
			{
				// This stays 0 when sweepstakesInformation is null, so the sub-header then shows
				// zero entries.
				long sweestakesEntries = 0;
				
				SweepstakesInformation info = leaguesFeature.sweepstakesInformation;
				if (info != null)
				{
					sweestakesEntries = (long)info.sweepstakesEntries;
				}
				
				headerLabel.text = sweepstakesEosTexts.header;
				subHeaderLabel.text = UpdateTextWithEntries(sweepstakesEosTexts.subHeader, sweestakesEntries);
				entryPointLabel.text = sweepstakesEosTexts.entryPoints;
				emailHeaderLabel.text = sweepstakesEosTexts.emailHeader;
				emailConfirmationHeaderLabel.text = sweepstakesEosTexts.emailConfirmationHeader;
				emailConfirmationMessageLabel.text = sweepstakesEosTexts.emailConfirmationMessage;

				AddButtonTexts(sweepstakesEosTexts);
			}
		}

		/// <summary>
		/// Substitutes the entry count, formatted as short currency, into the format string's {0}
		/// placeholder. A null or empty format string is returned unchanged. A placeholder index
		/// above 0 would make string.Format throw.
		/// </summary>
		private string UpdateTextWithEntries(string formatString, long entries)
		{
			if (!string.IsNullOrEmpty(formatString))
			{
				string entriesPrettyString = entries.FormatLongForShortCurrency(false);
				formatString = string.Format(formatString, entriesPrettyString);
			}
			return formatString;
		}

		/// <summary>
		/// Only non-empty texts overwrite the FSM variables, so an empty text keeps the FSM's
		/// current value. The event is sent whether or not any variable changed.
		/// </summary>
		private void AddButtonTexts(SweepstakesEosTexts sweepstakesEosTexts)
		{
			if (!string.IsNullOrEmpty(sweepstakesEosTexts.enterSweepstakesButton))
			{
				fsm.FsmVariables.GetFsmString(EnterSweepstakesButtonTextKey).Value = sweepstakesEosTexts.enterSweepstakesButton;
			}
			if (!string.IsNullOrEmpty(sweepstakesEosTexts.submitEmailButton))
			{
				fsm.FsmVariables.GetFsmString(SubmitEmailButtonTextKey).Value = sweepstakesEosTexts.submitEmailButton;
			}
			if (!string.IsNullOrEmpty(sweepstakesEosTexts.doneButton))
			{
				fsm.FsmVariables.GetFsmString(DoneButtonTextKey).Value = sweepstakesEosTexts.doneButton;
			}
			fsm.Fsm.Event(UpdateButtonTextEvent);
		}
	}
}
