/*
 * Fills one competition-event table row from a keyed dictionary and turns its button presses into
 * named ButtonPressed calls; a second class starts an event's tournament and loads that event's
 * progress data. UpdateFromDictionary caches the buy-in and skip round, then sets every label.
 * SetupButtons then picks which buttons to show from the event type, comparing the user's chips or
 * gold with a cost. View setup and clicks report through SendButtonStat, which reads eventId, so
 * eventId should be set before the cell is filled. SendProgressDataRequest validates a response
 * before storing it in CompetitionEventsFeature, and it lets only one request run at a time.
 */
namespace Wellezo.Poker.Features.CompetitionEvents
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Tracking.ZTrack;
	using Wellezo.Casino.Unity;
	using Wellezo.Casino.Utility;
	using Wellezo.Poker.Auth;

	public class CompetitionEventsMainTableCell : Behavior
	{
		private static readonly ClassLogger classLogger = new ClassLogger(typeof(CompetitionEventsMainTableCell).FullName);
		public const int DefaultRound = 1;

		/// <summary>
		/// Receives a button name ("PlayButton", "BuyChipsGold" or "SkipRound") and, for skip, the
		/// round number. Every handler returns early when it is null, and OnReturnedToPool clears
		/// it.
		/// </summary>
		public Action<string, object> ButtonPressed;
		
		#region Serializable Fields
		[SerializeField]
		private UILabel roundTextLabel = null;
		
		[SerializeField]
		private UILabel tableSizeLabel = null;
		
		[SerializeField]
		private UILabel tableBuyInLabel = null;

		[SerializeField]
		private UILabel tableBuyInAmountLabel = null;

		[SerializeField]
		private UILabel firstPlaceLabel = null;
		
		[SerializeField]
		private UILabel secondPlaceLabel = null;

		[SerializeField]
		private UILabel thirdPlaceLabel = null;
		
		[SerializeField]
		private UILabel firstPlaceAmountLabel = null;
		
		[SerializeField]
		private UILabel secondPlaceAmountLabel = null;

		[SerializeField]
		private UILabel thirdPlaceAmountLabel = null;
		
		[SerializeField]
		private UILabel tableRoundCompleteLabel = null;

		[SerializeField]
		private UILabel tableSkipButtonDescLabel = null;
		[SerializeField]
		private UILabel buyInButtonLabel = null;
		
		[SerializeField]
		private UILabel buyChipsButtonLabel = null;
		
		[SerializeField]
		private UILabel buyGoldButtonLabel = null;
		
		[SerializeField]
		private UILabel skipButtonLabel = null;
		
		/// <summary>
		/// This widget is anchored left and right to the parent widget in UpdateFromDictionary, and
		/// that method does nothing while it is unset.
		/// </summary>
		[SerializeField]
		private UIWidget uiWidget = null;
		#endregion
		
		#region Variables
		/// <summary>
		/// Set from key "b" and compared with the user's total chips to choose between Play and Buy
		/// Chips.
		/// </summary>
		private long tableBuyIn = 0;
		/// <summary>
		/// Set from key "rtst". A Shootout cell offers skip only when this is above zero, and
		/// OnSkipButtonPressed passes it to listeners.
		/// </summary>
		private int roundToSkipTo = 0;

		/// <summary>
		/// Used by SendButtonStat to pick the tracking report and the event type and progress
		/// values it sends.
		/// </summary>
		public int eventId { get; set; }
		#endregion
		
		public void UpdateFromDictionary(CheckableDictionary dictionary)
		{
			// Returns before changing anything if there is no data, or if either field that is
			// used later without a null check is unset.
			if (dictionary == null || dictionary.Count == 0 || this.buyInButtonLabel == null || this.uiWidget == null)
			{
				return;
			}

			// A dictionary without "b" leaves the cell showing whatever it showed before.
			if (!dictionary.Contains("b"))
			{
				return;
			}

			this.tableBuyIn = dictionary.GetLong("b");
			this.roundToSkipTo = dictionary.GetInt("rtst");

			// Must follow the two assignments above, because the button logic reads tableBuyIn and
			// roundToSkipTo.
			SetupButtons(dictionary);
			
			// Each label shows the string under its key and is hidden when the key is absent.
			SetUILabelFromKey(roundTextLabel, dictionary, "rnd");
			SetUILabelFromKey(tableSizeLabel, dictionary, "pc");

			SetUILabelFromKey(tableBuyInLabel, dictionary, "bil");
			SetUILabelFromKey(tableBuyInAmountLabel, dictionary, "bia");
			
			SetUILabelFromKey(firstPlaceLabel, dictionary, "pl1");
			SetUILabelFromKey(secondPlaceLabel, dictionary, "pl2");
			SetUILabelFromKey(thirdPlaceLabel, dictionary, "pl3");
			
			SetUILabelFromKey(firstPlaceAmountLabel, dictionary, "pa1");
			SetUILabelFromKey(secondPlaceAmountLabel, dictionary, "pa2");
			SetUILabelFromKey(thirdPlaceAmountLabel, dictionary, "pa3");

			// Stretches the cell horizontally: its left and right anchors take the parent widget's
			// targets with zero offset, then both widgets re-resolve their anchors.
			UIWidget parentWidget = gameObject.transform.parent.GetComponent<UIWidget>();
			if (parentWidget != null)
			{
				uiWidget.leftAnchor.Set(parentWidget.leftAnchor.Target);
				uiWidget.leftAnchor.absolute = 0;

				uiWidget.rightAnchor.Set(parentWidget.rightAnchor.Target);
				uiWidget.rightAnchor.absolute = 0;

				parentWidget.ResetAnchors();
				uiWidget.ResetAnchors();
			}
		}

		private void SetupButtons(CheckableDictionary dictionary)
		{
			// forceDisable writes each text but hides every button label; the event-type branch
			// below re-enables only the ones that apply.
			this.SetUILabelFromKey(this.buyInButtonLabel, dictionary, "bb", true);
			this.SetUILabelFromKey(this.buyChipsButtonLabel, dictionary, "bcbl", true);
			this.SetUILabelFromKey(this.buyGoldButtonLabel, dictionary, "bgbl", true);
			this.SetUILabelFromKey(this.skipButtonLabel, dictionary, "skbl", true);
			this.SetUILabelFromKey(this.tableSkipButtonDescLabel, dictionary, "skt", true);
			this.SetUILabelFromKey(this.tableRoundCompleteLabel, dictionary, "cmpl", true);

			// A missing "et" gives an empty string and falls to the warning, which leaves all
			// button labels hidden.
			string eventType = dictionary.GetString("et", string.Empty);
			switch (eventType)
			{
				case "SitNGo":
					this.SetupBuyinBuyChipsButtons(dictionary);
					break;

				case "Shootout":
					this.SetupShootoutButtons(dictionary);
					break;

				default:
					classLogger.Warning("SetupButtons", "SetupButtonsInvalid Competition Events Type detected.");
					break;
			}
		}
		
		/// <summary>
		/// Sets the text to the key's string, or empty when the key is absent. The label is shown
		/// only when the key exists and forceDisable is false. A null label or dictionary is
		/// ignored.
		/// </summary>
		private void SetUILabelFromKey(UILabel label, CheckableDictionary dictionary, string key, bool forceDisable = false)
		{
			if (label == null || dictionary == null)
			{
				return;
			}

			label.text = dictionary.GetString(key, string.Empty);
			label.gameObject.SetActive(!forceDisable && dictionary.Contains(key));
		}

		/// <summary>
		/// Shows exactly one of Play and Buy Chips and reports a view stat for the one shown.
		/// Example: 5000 chips against a buy-in of 5000 shows Play because the test is &gt;=, while
		/// 4999 shows Buy Chips. With no PokerUserData, chips count as 0.
		/// </summary>
		private void SetupBuyinBuyChipsButtons(CheckableDictionary dictionary)
		{
			PokerUserData userData = Wellezo.Casino.CasinoApp.instance.user.userData as PokerUserData;
			long userChips = (userData != null) ? userData.totalChips : 0;
			
			bool isBuyInButtonValid = userChips >= this.tableBuyIn;
			this.buyInButtonLabel.gameObject.SetActive(isBuyInButtonValid);
			this.buyChipsButtonLabel.gameObject.SetActive(!isBuyInButtonValid);

			if (isBuyInButtonValid)
			{
				this.SendButtonStat(ZTrackConst.Class.playnow, ZTrackConst.Genus.view);
			}
			else
			{
				this.SendButtonStat(ZTrackConst.Class.buychips, ZTrackConst.Genus.view);
			}
		}

		/// <summary>
		/// Always shows the skip description, then either Skip when gold covers the "sc" cost or
		/// Buy Gold otherwise. A missing "sc" means a cost of 0, so any non-negative gold shows
		/// Skip.
		/// </summary>
		private void SetupSkipRoundBuyGoldButtons(CheckableDictionary dictionary)
		{
			PokerUserData userData = Wellezo.Casino.CasinoApp.instance.user.userData as PokerUserData;
			long userGold = (userData != null) ? userData.gold : 0;
			long costToSkipLevel = dictionary.GetLong("sc", 0);

			bool isBuyInButtonValid = userGold >= costToSkipLevel;
			this.tableSkipButtonDescLabel.gameObject.SetActive(true);
			this.skipButtonLabel.gameObject.SetActive(isBuyInButtonValid);
			this.buyGoldButtonLabel.gameObject.SetActive(!isBuyInButtonValid);

			if (isBuyInButtonValid)
			{
				this.SendButtonStat(ZTrackConst.Class.skip_round, ZTrackConst.Genus.view);
			}
			else
			{
				this.SendButtonStat(ZTrackConst.Class.buygold, ZTrackConst.Genus.view);
			}
		}

		private void SetupShootoutButtons(CheckableDictionary dictionary)
		{
			// Handle shootouts, that are not round based. 
			if (dictionary == null)
			{
				return;
			}

			// Check if buy chips should appear an interactible 
			if (dictionary.GetBool("icr", false))
			{
				this.SetupBuyinBuyChipsButtons(dictionary);
			}
			else if (dictionary.GetBool("irc", false))
			{
				this.tableRoundCompleteLabel.gameObject.SetActive(true);
			}
			else if (this.roundToSkipTo > 0)
			{
				this.SetupSkipRoundBuyGoldButtons(dictionary);
			}
		}
		
		public void OnPlayButtonPressed()
		{
			// The null check comes first, so no click stat is sent when nobody listens.
			if (this.ButtonPressed == null)
			{
				return;
			}
			
			this.SendButtonStat(ZTrackConst.Class.playnow, ZTrackConst.Genus.click);
			this.ButtonPressed("PlayButton", null);
		}

		public void OnBuyChipsGoldButtonPressed()
		{
			if(this.ButtonPressed == null)
			{
				return;
			}

			//  This can be used for either Buychips or Buygold.  We initalize the stat to Buychips.  We set the value to Buygold if the Buy Gold button is active.
			ZTrackConst.Class buyType = ZTrackConst.Class.buychips;
			// The setup methods show at most one of Buy Chips and Buy Gold, so the active gold
			// label decides which stat class this shared handler reports.
			if (this.buyGoldButtonLabel.gameObject.activeSelf)
			{ 
				buyType = ZTrackConst.Class.buygold;
			}

			this.SendButtonStat(buyType, ZTrackConst.Genus.click);
			this.ButtonPressed("BuyChipsGold", null);
		}
		
		public void OnSkipButtonPressed()
		{
			if (this.ButtonPressed == null)
			{
				return;
			}
			
			// The round number is boxed into the object argument. No click stat is sent here.
			this.ButtonPressed("SkipRound", this.roundToSkipTo);
		}
		
		/// <summary>
		/// Drops all subscribers, so a reused cell cannot call handlers from its previous use.
		/// </summary>
		public void OnReturnedToPool()
		{
			ButtonPressed = null;
		}

		/// <summary>
		/// Builds an event_screen report for eventId. When CompetitionEventsFeature is not cached,
		/// the phylum, value and milestone go out as empty strings.
		/// </summary>
		private void SendButtonStat(ZTrackConst.Class @class, ZTrackConst.Genus genus)
		{
			//  Send appropriatate stat
			CompetitionEventsFeature feature = Wellezo.Casino.CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();

			string currentMilestone = string.Empty;
			string eventType = string.Empty;
			string progressValue = string.Empty;
			if (feature != null)
			{
				currentMilestone = feature.GetUserChipsAsZTrackString();
				eventType = feature.GetEventTypeAsZtrackString(this.eventId);
				progressValue = feature.GetUserProgressRawScoreAsZTrackString(this.eventId);
			}

			CompetitionEventsFeature.GetEventZTrackReportForId(this.eventId).KingdomStrict(ZTrackConst.Kingdom.event_screen)
				.PhylumStrict(eventType).ClassStrict(@class).GenusStrict(genus).ValueStrict(progressValue).MilestoneStrict(currentMilestone)
				.Report();
		}
	}
}

namespace Wellezo.Poker.Features.CompetitionEvents
{
	using System;
	using System.Collections.Generic;
	using Wellezo.Casino;
	using Wellezo.Casino.FeatureFramework;
	using Wellezo.Casino.Network;
	using Wellezo.Casino.Platform.SmartFox.Packets.Model;
	using Wellezo.Casino.Tracking.ZTrack;
	using Wellezo.Casino.Utility;
	using Wellezo.Casino.Unity;
	using Wellezo.Casino.Unity.Assets;
	using Wellezo.Poker.Features.CompetitionEvents.DataSources;
	using Wellezo.Poker.Features.SitNGo;
	using Wellezo.Poker.Features.Shootout;
	using Wellezo.Poker.Features.TableList;
	using Wellezo.Poker.Lobby;

	/// <summary>
	/// Starts a tournament for a competition event and loads per-event progress data into
	/// CompetitionEventsFeature.
	/// </summary>
	[CasinoFeature(Name)]
	public class CompetitionEventsMainUIFeature : InstantFeature
	{
		public const string Name = "CompetitionEvents_Helpers_ProgressData";

		/// <summary>
		/// These sentinels are the defaults for GetString and GetInt. Getting one back counts as
		/// the key being missing, so a real -1 or this exact text is rejected too.
		/// </summary>
		private const string BadBaseString = "INVALID DEFAULT VALUE. PLEASE DEBUG THIS.";
		private const int BadDefaultInt = -1;

		private static readonly ClassLogger classLogger = new ClassLogger(typeof(CompetitionEventsMainUIFeature).FullName);

		/// <summary>
		/// Blocks a second SendProgressDataRequest; it is cleared in HandleProgressDataSuccess and
		/// in the fail handler.
		/// </summary>
		private bool isProgressDataRequestInFlight = false;

		/// <summary>
		/// Removes asset request handlers registered for this object, but only if the AssetManager
		/// singleton still exists, then runs base disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (BehaviorSingleton<AssetManager>.IsInstanceValid())
			{
				BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(this);
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Whenever a needed feature or config is missing, this logs a warning and shows the
		/// generic error popup instead of routing.
		/// </summary>
		public void JoinTournament(int eventId)
		{
			CompetitionEventsFeature competitionEventFeature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();

			if (competitionEventFeature == null) 
			{
				classLogger.Warning("JoinTournament",
					"Failed to get feature.",
					"EventId={0} Feature={1}",
					eventId, "feature.UnifiedClient.CompetitionEvents");

				CompetitionEventErrorCheck.ShowCompetitionEventsErrorPopup();
				return;
			}

			CompetitionEventsConfigDataSource configDataSource = competitionEventFeature.GetConfigDataSource(eventId);

			if (configDataSource == null)
			{
				classLogger.Warning("JoinTournament",
					"Failed to retrieve non-null configDataSource.",
					"EventId={0}", eventId);
				CompetitionEventErrorCheck.ShowCompetitionEventsErrorPopup();
				return;
			}

			// Only the exact string "Shootout" takes this branch; any other type, including empty,
			// goes down the SitNGo path.
			bool isShootout = (configDataSource.competitionEventType == "Shootout");
			if (isShootout)
			{
				ShootoutFeature shootoutFeature = CasinoApp.instance.features.GetCached<ShootoutFeature>();
				if (shootoutFeature == null)
				{
					classLogger.Warning("JoinTournament",
						"Failed to get feature.",
						"EventId={0} Feature={1}",
						eventId, "Shootout");
					CompetitionEventErrorCheck.ShowCompetitionEventsErrorPopup();
					return;
				}

				// The shootout request carries the feature's shootoutConfigId, not eventId.
				CheckableDictionary requestJoinUserDictionary = new CheckableDictionary(new Dictionary<string, object>
				{
					{"id", competitionEventFeature.shootoutConfigId}
				});
				
				Singleton<PokerRouter>.instance.RequestDestination("FindShootoutTournament", requestJoinUserDictionary);
			}
			else
			{
				SitNGoFeature sitNGoFeature = CasinoApp.instance.features.GetCached<SitNGoFeature>();
				if (sitNGoFeature == null)
				{
					classLogger.Warning("JoinTournament",
						"Failed to get feature.",
						"EventId={0}, Feauture={1}",
						eventId, "SitNGoFeature");
					CompetitionEventErrorCheck.ShowCompetitionEventsErrorPopup();
					return;
				}

				// Competition-event SitNGo tables always use Fast speed.
				TableSelectorConfig.GameSpeed gameSpeed = TableSelectorConfig.GameSpeed.Fast;
				TableListFeature tableListFeature = CasinoApp.instance.features.GetCached<TableListFeature>();
				if (tableListFeature == null)
				{
					classLogger.Warning("JoinTournament",
						"Failed to get feature.",
						"EventId={0}, Feauture={1}",
						eventId, "feature.UnifiedClient.TableList");
					CompetitionEventErrorCheck.ShowCompetitionEventsErrorPopup();
					return;
				}

				// InitializeTournamentTable runs first, so the SitNGoFeature fields are set before
				// routing, which passes a null payload.
				if (tableListFeature.AreBlindsValid(configDataSource.bigBlind, configDataSource.smallBlind))
				{
					InitializeTournamentTable(sitNGoFeature, configDataSource.bigBlind, configDataSource.smallBlind,
						configDataSource.tablePlayerCount, gameSpeed, configDataSource.tableBuyIn, configDataSource.firstPlacePrize, configDataSource.eventId);
					Singleton<PokerRouter>.instance.RequestDestination("FindSitNGoTournament", null);   
				}
				else
				{
					classLogger.Warning("JoinTournament",
						"Table properties were not loaded properly.",
						"SmallBlind={0} BigBlind={1} EventId={2}",
						configDataSource.smallBlind, configDataSource.bigBlind, eventId);
					CompetitionEventErrorCheck.ShowCompetitionEventsErrorPopup();
				}
			}
		}

		/// <summary>
		/// Copies the event's table settings onto the SitNGo feature, uses the shared default fee,
		/// and tags the table with SubGameMode.CompetitionEvents and the event id as a string.
		/// </summary>
		private void InitializeTournamentTable(SitNGoFeature sitNGoFeature, long bigBlind, long smallBlind, int playerCount, TableSelectorConfig.GameSpeed gameSpeed, long buyIn, long firstPlacePrize, int eventId)
		{
			sitNGoFeature.bigBlind = bigBlind;
			sitNGoFeature.smallBlind = smallBlind;
			sitNGoFeature.playerCount = playerCount;
			sitNGoFeature.gameSpeed = gameSpeed;
			sitNGoFeature.minimumBuyIn = buyIn;
			sitNGoFeature.tournamentFee = CompetitionEventsFeature.DefaultSnGTournamentFee;
			sitNGoFeature.firstPlacePrize = firstPlacePrize;
			sitNGoFeature.subGameConfig = new SubGameConfig(SubGameMode.CompetitionEvents, eventId.ToString());
		}

		public AjaxRequest GetProgressDataRequest(int eventId)
		{
			return new CompetitionEventsProgressDataRequest(eventId);
		}

		public void SendProgressDataRequest(int eventId, Action<bool> callback)
		{
			// A call made while a request is pending is dropped without invoking callback.
			if (this.isProgressDataRequestInFlight)
			{
				// Make sure there are not multiple in flight requests
				return;
			}

			// Each delegate captures eventId and callback, so the response is tied to the event
			// that asked for it.
			AjaxResponseDataValidator validator = delegate(AjaxResponse response)
			{
				return this.ValidateProgressDataResponse(eventId, response);
			};

			AjaxResponseHandler handler = delegate(AjaxResponse response)
			{
				this.HandleProgressDataSuccess(eventId, response, callback);
			};

			AjaxResponseHandler failHandler = delegate(AjaxResponse response)
			{		
				this.isProgressDataRequestInFlight = false;
				callback(false);
			};

			this.GetProgressDataRequest(eventId).Send(validator, handler, failHandler);
			this.isProgressDataRequestInFlight = true;
		}
		
		/// <summary>
		/// Parses "pd" into a new data source, stores it on CompetitionEventsFeature under eventId,
		/// and reports true. If the feature is missing, nothing is stored and callback gets false.
		/// </summary>
		private void HandleProgressDataSuccess(int eventId, AjaxResponse response, Action<bool> callback)
		{
			CompetitionEventsProgressDataSource progressDataSource = new CompetitionEventsProgressDataSource();
			progressDataSource.UpdateFromDictionary(response.responseData.GetDictionaryCheckable<CheckableDictionary>("pd"));

			CompetitionEventsFeature competitionEventFeature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
			if (competitionEventFeature == null)
			{
				classLogger.Warning("HandleProgressDataSuccess",
					"Failed to retrieve feature.",
					"EventId={0} Feature={1}",
					eventId, "feature.UnifiedClient.CompetitionEvents");
				callback(false);
				this.isProgressDataRequestInFlight = false;
				return;
			}

			competitionEventFeature.AddProgressDataSource(eventId, progressDataSource);
			callback(true);

			this.isProgressDataRequestInFlight = false;
		}

		/// <summary>
		/// Accepts a response only when "ec" is 0 and "pd" holds every required field; the first
		/// failed check logs and returns false. Only an error-code failure is also reported to
		/// tracking.
		/// </summary>
		private bool ValidateProgressDataResponse(int eventId, AjaxResponse response)
		{
			int returnCode = response.responseData.GetInt("ec", BadDefaultInt);
			if (!returnCode.Equals(0))
			{
				classLogger.Warning("ValidateProgressDataResponse",
					"Server returned a non-successful error code.",
					"Key={0} errorCode={1} eventId={2}",
					"ec", returnCode, eventId);

				CompetitionEventsFeature.GetEventZTrackReport().KingdomStrict(ZTrackConst.Kingdom.event_screen)
					.GenusStrict(ZTrackConst.Genus.fail).ValueStrict(returnCode).Report();
				return false;
			}
			
			CheckableDictionary progressDataDictionary = response.responseData.GetDictionaryCheckable<CheckableDictionary>("pd");
			if (progressDataDictionary.Count == 0)
			{
				classLogger.Error("ValidateProgressDataResponse",
					"ProgressData was empty.",
					"Key={0} EventId={1}",
					"pd", eventId);
				return false;
			}

			// The level must be stored as a long, not just be present.
			if (!progressDataDictionary.KeyIsType<long>("lvl"))
			{
				classLogger.Error("ValidateProgressDataResponse",
					"Failed to retrieve progress level.",
					"Key={0} EventId={1}",
					"lvl", eventId);
				return false;
			}
			
			int currentUserProgress = progressDataDictionary.GetInt("pr", BadDefaultInt);
			if (currentUserProgress.Equals(BadDefaultInt))
			{
				classLogger.Error("ValidateProgressDataResponse",
					"Failed to retrieve current user progress.",
					"Key={0} EventId={1}",
					"pr", eventId);
				return false;
			}

			int rawScore = progressDataDictionary.GetInt("rs", BadDefaultInt);
			if (rawScore.Equals(BadDefaultInt))
			{
				classLogger.Error("ValidateProgressDataResponse",
					"Failed to retrieve raw score for user.",
					"Key={0} EventId={1}",
					"rs", eventId);
				return false;
			}

			int maxProgressToLevel = progressDataDictionary.GetInt("prm", BadDefaultInt);
			if (maxProgressToLevel.Equals(BadDefaultInt))
			{
				classLogger.Error("ValidateProgressDataResponse",
					"Failed to retrieve progress to next level for user.",
					"Key={0} EventId={1}",
					"prm", eventId);
				return false;
			}

			string levelTitle = progressDataDictionary.GetString("lt", BadBaseString);
			if (levelTitle.Equals(BadBaseString))
			{
				classLogger.Error("ValidateProgressDataResponse",
					"Failed to retrieve level title.",
					"Key={0} EventId={1}",
					"lt", eventId);
				return false;
			}
			
			string levelBody = progressDataDictionary.GetString("lb", BadBaseString);
			if (levelBody.Equals(BadBaseString))
			{
				classLogger.Error("ValidateProgressDataResponse",
					"Failed to retrieve level body.",
					"Key={0} EventId={1}",
					"lb", eventId);
				return false;
			}
			
			int giftId = progressDataDictionary.GetInt("gi", BadDefaultInt);
			if (giftId.Equals(BadDefaultInt))
			{
				classLogger.Error("ValidateProgressDataResponse",
					"Failed to retrieve valid gift id.",
					"Key={0} EventId={1}",
					"gi", eventId);
				return false;
			}
			
			string giftImageUrl = progressDataDictionary.GetString("tiu", BadBaseString);
			if (giftImageUrl.Equals(BadBaseString))
			{
				classLogger.Error("ValidateProgressDataResponse",
					"Failed to retrieve gift image url.",
					"Key={0} EventId={1}",
					"tiu", eventId);
				return false;
			}

			// "ttp" is optional: an absent list passes, but a list that is present must be fully
			// valid.
			List<object> topUsersArray = progressDataDictionary.GetArray("ttp");
			if (topUsersArray != null)
			{
				if (!this.ValidateTopUsers(topUsersArray, eventId))
				{
					return false;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Each entry must be a Dictionary&lt;string, object&gt; with name, image URL, level,
		/// progress, max progress and an "im" key. One bad entry rejects the whole response; an
		/// empty list passes.
		/// </summary>
		private bool ValidateTopUsers(List<object> topUsersArray, int eventId)
		{
			int topUserCount = topUsersArray.Count;
			for (int i = 0; i < topUserCount; i++)
			{
				object item = topUsersArray[i];
				Dictionary<string, object> itemAsDictionary = item as Dictionary<string, object>;

				if (itemAsDictionary == null)
				{
					classLogger.Warning("ValidateTopUsers",
						"An item within the top user array was not in the correct format.",
						"EventId={0} Index={1}",
						eventId, i);
					return false;
				}

				CheckableDictionary topUserDictionary = new CheckableDictionary(itemAsDictionary);

				string name = topUserDictionary.GetString("n", BadBaseString);
				if (name.Equals(BadBaseString))
				{
					classLogger.Warning("ValidateTopUsers",
						"Failed to retrieve user name.",
						"Key={0} EventId={1} Index={2}",
						"n", eventId, i);
					return false;
				}

				string imageUrl = topUserDictionary.GetString("u", BadBaseString);
				if (imageUrl.Equals(BadBaseString))
				{
					classLogger.Warning("ValidateTopUsers",
						"Failed to retrieve user image url.",
						"Key={0} EventId={1} Index={2}",
						"u", eventId, i);
					return false;
				}

				int userLevel = topUserDictionary.GetInt("lvl", BadDefaultInt);
				if (userLevel.Equals(BadDefaultInt))
				{
					classLogger.Warning("ValidateTopUsers",
						"Failed to retrieve user level.",
						"Key={0} EventId={1} Index={2}",
						"lvl", eventId, i);
					return false;
				}

				int currentProgress = topUserDictionary.GetInt("pr", BadDefaultInt);
				if (currentProgress.Equals(BadDefaultInt))
				{
					classLogger.Warning("ValidateTopUsers",
						"Failed to retrieve user progress amount.",
						"Key={0} EventId={1} Index={2}",
						"pr", eventId, i);
					return false;
				}

				int maxProgress = topUserDictionary.GetInt("prm", BadDefaultInt);
				if (maxProgress.Equals(BadDefaultInt))
				{
					classLogger.Warning("ValidateTopUsers",
						"Failed to retrieve max progress for user.",
						"Key={0} EventId={1} Index={2}",
						"prm", eventId, i);
					return false;
				}

				// Only the presence of "im" is checked, not its value or type.
				if (!topUserDictionary.Contains("im"))
				{
					classLogger.Warning("ValidateTopUsers",
						"User dictionary does not specifiy if it is the current user.",
						"Key={0} EventId={1} Index={2}",
						"im", eventId, i);
					return false;
				}
			}

			return true;
		}
	}
}
