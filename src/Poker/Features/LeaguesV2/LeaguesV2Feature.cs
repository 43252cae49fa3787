/*
 * Fetches the player's league configuration and leaderboards over an AJAX request, turns the
 * response into a LeaguesV2FeatureModel, and keeps that model fresh. HandleSuccess passes the
 * response to ParseGetUserLeaderboards, which calls ParseConfig first and then
 * ParseLeagueLeaderboard and ParseFriendLeaderboard; both of those build entries through
 * ParseLeaderboardPlayer. The config must be parsed first, because tier indexes in the
 * leaderboards are checked against the tier list it builds. A fresh request is sent when the
 * refresh timer fires, when an opt-in/out call succeeds and when a SmartFox "leaguesV2UserUpdate"
 * packet arrives. The model, the staleness flag and the request and timer handles are shared by
 * all of these paths.
 */
#define CASINO_LOG

//
// Class LeaguesV2Feature
//

using UnityEngine;

using System;
using System.Collections.Generic;

using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI.Popups;

using Wellezo.Poker.Features.TicketRewards;
using Wellezo.Poker.UI.LeaguesV2;

namespace Wellezo.Poker.Features.LeaguesV2
{
	/// <summary>
	/// Feature that owns the league model and the requests that refresh it. It also relays league
	/// pushes from the active SmartFox session to the static delegates and banners.
	/// </summary>
	[CasinoFeature(Name)]
	public class LeaguesV2Feature : AjaxFeature
	{
		#region Public Fields
		public const string Channel = "LeaguesV2Feature";

		public const string Name = "feature.UnifiedClient.LeaguesV2Feature";

		public const string AtlasName = "LeaguesV2BadgesAtlas";

		public const int InvalidTier = -1;

		public const string UnifiedMessagingPromotionEventName = "PromotionEvent";

		public const string UnifiedMessagingTablePromotionEventName = "TablePromotionEvent";

		/// <summary>
		/// Replaced only when a response parses completely, so a bad response leaves the previous
		/// model in place. It stays null until the first good response, and the tier lookups below
		/// dereference it without a null check.
		/// </summary>
		public LeaguesV2FeatureModel model;

		/// <summary>
		/// Set to true when the latest successful HTTP response could not be parsed, and cleared by
		/// the next one that parses. HandleFailure does not touch it.
		/// </summary>
		public bool isModelStale;
		#endregion Public Fields

		#region Private Fields
		private const string InstantPromotionBannerName = "InstantPromotionBanner";

		private const string ResponseLeagues = "leagues";

		private const string NewState = "newState";
		private const string Error = "error";

		private const string ResponseConfigData = "config";

		/// <summary>
		/// Keys inside each entry of the config's tier array. A tier's index in that array is the
		/// tier number used everywhere else in this class.
		/// </summary>
		private const string ResponseTierDataKey = "t";
		private const string ResponseTierDataNameKey = "n";
		private const string ResponseTierDataLocalizedName = "loc";
		private const string ResponseTierDataPromotionCutoff = "p";
		private const string ResponseTierDataPromotionTickets = "pt";
		private const string ResponseTierDataDemotionCutoff = "d";
		private const string ResponseTierDataDemotionTickets = "dt";
		private const string ResponseTierDataSafeTickets = "st";
		private const string ResponseTierInstantPromotionPointsGoal = "g";
		private const string ResponseTierInstantPromotionTickets = "ipt";

		private const string ResponseOptInOutKey = "oi";
		private const string ResponseFTUEKey = "lcf";
		private const string ResponseLockedKey = "locked";
		private const string ResponseAutoRefreshInterval = "rr";
		private const string ResponseRefreshOnReturnToLobby = "rtl";

		private const string ResponseLeagueLeaderboard = "leagueLB";
		private const string ResponseLeagueLeaderboardBucket = "bucket";
		private const string ResponseLeagueLeaderboardBucketTier = "tier";
		private const string ResponseLeagueLeaderboardBucketSize = "bs";
		private const string ResponseLeagueLeaderboardBucketTimeRemaining = "tr";

		private const string ResponseFriendLeaderboard = "friendLB";
		private const string ResponseFriendLeaderboardFriends = "friends";
		private const string ResponseFriendLeaderboardFriendsOmitted = "omitted";

		/// <summary>
		/// Keys of one player entry, shared by the league and friend leaderboards. "t" and "p" also
		/// appear in other dictionaries, but they are looked up in separate dictionaries, so they
		/// do not clash.
		/// </summary>
		private const string ResponseLeaderboardUserRank = "r";
		private const string ResponseLeaderboardUserScore = "s";
		private const string ResponseLeaderboardUserName = "f";
		private const string ResponseLeaderboardUserUrl = "p";
		private const string ResponseLeaderboardUserSnuid = "z";
		private const string ResponseLeaderboardUserTier = "t";

		private const string ResponseIntervalId = "iid";

		private static readonly ClassLogger classLogger = new ClassLogger(typeof(LeaguesV2Feature).FullName);
		#endregion Private Fields

		#region Public Properties
		/// <summary>
		/// Maps seat number to league tier. OnLeaguesV2UserInfo rebuilds it from scratch on each
		/// packet, and it is null until the first packet. If a seat number repeats, the last entry
		/// wins.
		/// </summary>
		public System.Collections.Generic.Dictionary<int, int> playerTiers { get; private set; }
		#endregion Public Properties

		#region Public Delegates
		public delegate void FeatureUpdatedHandler(LeaguesV2Feature feature);

		public delegate void LeaguesUserInfoChangedHandler(LeaguesV2Feature leaguesV2Feature);

		public delegate void LeaguesUserUpdateHandler(int leaguesTier);
		#endregion Public Delegates

		#region Public Events
		public event FeatureUpdatedHandler FeatureUpdated;

		/// <summary>
		/// These are static delegate fields rather than events, so listeners can subscribe without
		/// holding a feature instance. Any code can also invoke them or replace them with plain
		/// assignment.
		/// </summary>
		public static LeaguesUserInfoChangedHandler LeaguesUserInfoChanged;

		//Kept for the notification. When instant promotion or rollover occurs, notification will still be triggered.
		public static LeaguesUserUpdateHandler LeaguesUserUpdate;
		#endregion Public Events

		#region Public Enumerators
		/// <summary>
		/// Zone of a rank within a tier, as computed by GetTierZone from the tier's cutoffs and the
		/// bucket size.
		/// </summary>
		public enum TierZone
		{
			Promotion,
			Safe,
			Demotion,
			Unknown
		}
		#endregion Public Enumerators

		#region Public Functions
		/// <summary>
		/// Tears down everything this instance started: both pending requests, the refresh timer,
		/// the session-change subscription and the packet handler on whichever session is active at
		/// the time.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (optInOutRequest != null)
			{
				optInOutRequest.Dispose();
			}

			if (updateRequest != null)
			{
				updateRequest.Dispose();
			}

			if (autoRefreshHandle != null)
			{
				CasinoUtility.CancelInvokeByRequester(autoRefreshHandle);
			}

			Wellezo.Casino.Singleton<Wellezo.Casino.Smartfox.SmartfoxConnectionManager>.instance.newActiveSession -= OnSessionChanged;

			RemoveResponseHandlers(smartfox);

			base.Dispose(disposing);
		}

		protected override AjaxRequest GetRequest()
		{
			return new GetUserLeaderboardsRequest();
		}

		protected override bool ValidateResponse(AjaxResponse response)
		{
			if(!Wellezo.Casino.Network.AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
			{
				classLogger.Error("ValidateResponse", "Failed to initialize from GetConfig response");
				return false;
			}

			return true;
		}

		/// <summary>
		/// On a first-time failure this reports initialization as failed. It still calls
		/// ScheduleAutoRefresh, but that only arms a timer if a model with a positive interval
		/// already exists, so a failure before any good response schedules no retry.
		/// </summary>
		protected override void HandleFailure(AjaxResponse response)
		{
			if (!isInitialized)
			{
				FinishInitialization(false);
			}
			ScheduleAutoRefresh();
		}

		/// <summary>
		/// Runs on both the first response and later refreshes. Session and packet handlers are
		/// attached only on the first call, even when that response fails to parse. FeatureUpdated
		/// fires only when a new model was accepted.
		/// </summary>
		protected override void HandleSuccess(AjaxResponse response)
		{
			//Parse response
			CheckableDictionary data = response.responseData;
			LeaguesV2FeatureModel newModel = ParseGetUserLeaderboards(data);

			bool responseIsValid = newModel != null;
			isModelStale = !responseIsValid;

			if (responseIsValid)
			{
				model = newModel;
			}

			//Set initialization state
			if (!isInitialized)
			{
				// FinishInitialization receives whether parsing worked, so a malformed first
				// response still completes initialization, as a failure.
				FinishInitialization(responseIsValid);
				Wellezo.Casino.Singleton<Wellezo.Casino.Smartfox.SmartfoxConnectionManager>.instance.newActiveSession += OnSessionChanged;

				AddResponseHandlers(smartfox);
			}

			//Notify listeners that feature has been updated
			if (responseIsValid && FeatureUpdated != null)
			{
				FeatureUpdated(this);
			}

			ScheduleAutoRefresh();
		}


		/// <summary>
		/// Disposes any request still in flight before sending a new one, so at most one update
		/// request exists. It reuses the same validate, success and failure callbacks as the
		/// initial load.
		/// </summary>
		public override void RefreshFeature()
		{
			if (updateRequest != null)
			{
				updateRequest.Dispose();
			}
			updateRequest = new GetUserLeaderboardsRequest();
			updateRequest.Send(ValidateResponse, HandleSuccess, HandleFailure);
		}

		/// <summary>
		/// Cancels any pending timer first, so only one refresh is ever scheduled. The interval is
		/// in seconds and is converted to milliseconds: "rr" = 300 gives a delay of 300000. An
		/// interval of zero or less turns automatic refresh off.
		/// </summary>
		private void ScheduleAutoRefresh()
		{
			if (autoRefreshHandle != null)
			{
				CasinoUtility.CancelInvokeByRequester(autoRefreshHandle);
				autoRefreshHandle = null;
			}

			if (model != null && model.autoRefreshInterval > 0)
			{
				autoRefreshHandle = new Handle();
				CasinoUtility.InvokeAfterDelay(autoRefreshHandle, model.autoRefreshInterval * 1000, RefreshFeature);
			}
		}

		/// <summary>
		/// Cancels an earlier opt request, and its handler is overwritten, so only the latest
		/// caller is answered. Success and failure both go to HandleOptInOutResponse, which
		/// receives the response either way.
		/// </summary>
		public void OptInOut(bool state, AjaxResponseHandler optInOutHandler = null)
		{
			if (optInOutRequest != null)
			{
				optInOutRequest.Cancel();
			}

			optInOutRequest = new SetOptInOutRequest(state);
			this.optInOutHandler = optInOutHandler;
			optInOutRequest.Send(ValidateOptInOutResponse, HandleOptInOutResponse, HandleOptInOutResponse);
		}

		private bool ValidateOptInOutResponse(AjaxResponse response)
		{
			if (response == null || !response.success)
			{
				classLogger.Error("ValidateOptInOutResponse", "Response failure");
				return false;
			}

			return true;
		}

		/// <summary>
		/// The caller's handler is called at most once and then cleared. optInOutRequest is cleared
		/// only in that branch. After a successful opt change the league data is reloaded so that
		/// optStatus reflects it.
		/// </summary>
		private void HandleOptInOutResponse(AjaxResponse response)
		{
			if (optInOutHandler != null)
			{
				optInOutHandler(response);
				optInOutHandler = null;
				optInOutRequest = null;
			}
			if (response != null && response.success)
			{
				RefreshFeature();
			}
		}

		/// <summary>
		/// Only raises FeatureUpdated so listeners re-read the model. It does not change
		/// showLeagueCenterFTUE itself.
		/// </summary>
		public void UpdateLeagueCenterFTUEFlag()
		{
			if (FeatureUpdated != null)
			{
				FeatureUpdated(this);
			}
		}

		/// <summary>
		/// A tier's name doubles as its badge sprite name. An out-of-range index is logged and
		/// yields an empty string instead of throwing.
		/// </summary>
		public string GetSpriteNameForTier(int tierIndex)
		{
			if (tierIndex < 0 || tierIndex >= model.tiers.Count)
			{
				classLogger.Error("GetSpriteNameForTier", "index out of bounds", "index={0} count={1}", tierIndex, model.tiers.Count);
				return string.Empty;
			}
			return model.tiers[tierIndex].tierName;
		}

		public string GetLocalizedNameForTier(int tierIndex)
		{
			if (tierIndex < 0 || tierIndex >= model.tiers.Count)
			{
				classLogger.Error("GetLocalizedNameForTier", "index out of bounds", "index={0} count={1}", tierIndex, model.tiers.Count);
				return string.Empty;
			}
			return model.tiers[tierIndex].localizedName;
		}

		/// <summary>
		/// Rank compares as zero-based against half-open ranges. With promotionCutoff 5,
		/// demotionCutoff 25 and leaguesLeaderboardMax 30: ranks 0–4 are Promotion, 5–24 are Safe,
		/// 25–29 are Demotion, and a negative rank or 30 and above is Unknown. A bad tier index is
		/// also Unknown.
		/// </summary>
		public TierZone GetTierZone(int tierIndex, int playerRank)
		{
			if (tierIndex < 0 || tierIndex >= model.tiers.Count)
			{
				return TierZone.Unknown;
			}
			TierData tier = model.tiers[tierIndex];

			if (playerRank >= 0 && playerRank < tier.promotionCutoff)
			{
				return TierZone.Promotion;
			}

			if (playerRank >= tier.promotionCutoff && playerRank < tier.demotionCutoff)
			{
				return TierZone.Safe;
			}

			if (playerRank >= tier.demotionCutoff && playerRank < model.leaguesLeaderboardMax)
			{
				return TierZone.Demotion;
			}

			return TierZone.Unknown;
		}
		#endregion Public Functions

		#region Unified Messaging
		/// <summary>
		/// Replaces playerTiers wholesale and then notifies LeaguesUserInfoChanged. If the packet
		/// is not a LeaguesV2UserInfo or carries no player data, the earlier map is kept and no
		/// notification is sent.
		/// </summary>
		public void OnLeaguesV2UserInfo(ISmartFoxPacket packet)
		{
			classLogger.Channel(LeaguesV2Feature.Channel, "OnLeaguesV2UserInfo", "received packet", "packet={0}", packet);

			LeaguesV2UserInfo userInfo = packet as LeaguesV2UserInfo;
			if (userInfo == null)
			{
				classLogger.Error("OnLeaguesV2UserInfo", "userInfo is null");
				return;
			}

			if (userInfo.playerData == null)
			{
				classLogger.Error("OnLeaguesV2UserInfo", "userInfo.playerData is null");
				return;
			}

			playerTiers = new System.Collections.Generic.Dictionary<int, int>();

			foreach (LeaguesV2UserInfo.PlayerData item in userInfo.playerData)
			{
				playerTiers[item.seatNumber] = item.tier;
			}

			if (LeaguesUserInfoChanged != null)
			{
				LeaguesUserInfoChanged(this);
			}
		}

		/// <summary>
		/// Moves the single packet subscription from the old session to the new one, so pushes keep
		/// arriving after a reconnect.
		/// </summary>
		private void OnSessionChanged(SmartfoxSession oldSession, SmartfoxSession newSession)
		{
			RemoveResponseHandlers(oldSession);
			AddResponseHandlers(newSession);
		}

		/// <summary>
		/// A null session is ignored, which covers the case where no session is active.
		/// </summary>
		private void AddResponseHandlers(SmartfoxSession smartfox)
		{
			if (smartfox == null)
			{
				return;
			}

			smartfox.AddResponseHandler("leaguesV2UserUpdate", OnSmartfoxPacket);
		}

		private void RemoveResponseHandlers(SmartfoxSession smartfox)
		{
			if (smartfox == null)
			{
				return;
			}
			
			smartfox.RemoveResponseHandler("leaguesV2UserUpdate", OnSmartfoxPacket);
		}
		#endregion Unified Messaging

		#region Private Functions
		/// <summary>
		/// Only the "leaguesV2UserUpdate" command is acted on. The packet is cast with as before it
		/// is handed on.
		/// </summary>
		public void OnSmartfoxPacket(string commandKey, ISmartFoxPacket packet)
		{
			if (commandKey.Equals("leaguesV2UserUpdate"))
			{
				HandleUserUpdate(packet as LeaguesV2UserUpdate);
			}
		}

		/// <summary>
		/// A rollover or instant promotion first refreshes ticket balances, because league rewards
		/// change them. An instant promotion also shows a banner. Both cases then pass the new tier
		/// to LeaguesUserUpdate. Every update ends by reloading league data.
		/// </summary>
		private void HandleUserUpdate(LeaguesV2UserUpdate packet)
		{
			if (packet.isRollover || packet.isInstantPromotion)
			{
				TicketRewardsFeature ticketsFeature = CasinoApp.instance.features.GetCached<TicketRewardsFeature>();

				if (ticketsFeature == null)
				{
					Singleton<Log>.instance.Error("{0}Feature= TicketRewardsFeature is null. Player's displayed ticket amount will not update for non-Leagues features until app re-entry.", "TicketRewardError:");
				}
				else
				{
					ticketsFeature.RefreshFeature();
				}
			}

			if (packet.isInstantPromotion)
			{
				Singleton<PopupFactory>.instance.CreateBanner(InstantPromotionBannerName, (popup) => { OnInstantPromotionBannerCreated(popup, packet); });
			}

			if(packet.isInstantPromotion || packet.isRollover)
			{
				if(LeaguesUserUpdate != null)
				{
					LeaguesUserUpdate(packet.tier);
				}
			}

			RefreshFeature();
		}

		/// <summary>
		/// Reads the connection manager's current session on each access, so Dispose and
		/// HandleSuccess act on whatever session is active at that moment.
		/// </summary>
		private SmartfoxSession smartfox
		{
			get
			{
				return Wellezo.Casino.Singleton<Wellezo.Casino.Smartfox.SmartfoxConnectionManager>.instance.activeSession;
			}
		}

		/// <summary>
		/// Runs once the banner exists. The popup is destroyed when it lacks the banner script or
		/// when the packet's tier is outside the current model, so an empty banner is never shown.
		/// A top-tier promotion uses a different subtitle key.
		/// </summary>
		private void OnInstantPromotionBannerCreated(GameObject popup, LeaguesV2UserUpdate packet)
		{
			InstantPromotionBanner banner = popup.GetComponent<InstantPromotionBanner>();

			if (banner == null)
			{
				classLogger.Error("OnInstantPromotionBannerCreated", "Created a Instant Promotion Banner that doesn't have the Instant Promotion Banner Script!");
				GameObject.Destroy(popup);
				return;
			}

			if (packet.tier < 0 || packet.tier >= model.tiers.Count)
			{
				classLogger.Error("OnInstantPromotionBannerCreated", "Invalid tier index", "tier={0} count={1}", packet.tier, model.tiers.Count);
				GameObject.Destroy(popup);
				return;
			}

			string spriteName = model.tiers[packet.tier].tierName;
			string localizedName = model.tiers[packet.tier].localizedName;

			banner.titleLabel.text = banner.bannerTitleKey.ZLocalize(localizedName);
			banner.bodyLabel.text = packet.isTopTier ? banner.bannerTopTierSubtitleKey.ZLocalize() : banner.bannerSubtitleKey.ZLocalize();

			banner.currentBadge.SetupBadge(spriteName, localizedName);
		}

		/// <summary>
		/// Reads in this order: newState, the leagues section, the config, then the error flag.
		/// When "error" is true, leaderboards are skipped and the model keeps the empty lists from
		/// its constructor. Any exception while reading, or a false result from a sub-parser,
		/// discards the whole model by returning null.
		/// </summary>
		private LeaguesV2FeatureModel ParseGetUserLeaderboards(CheckableDictionary data)
		{
			LeaguesV2FeatureModel feature = new LeaguesV2FeatureModel();

			try
			{
				feature.newState = data.GetBoolStrict(NewState);

				CheckableDictionary leaguesData = data.GetDictionaryCheckableStrict(ResponseLeagues);

				if (!ParseConfig(feature, leaguesData.GetDictionaryCheckableStrict(ResponseConfigData)))
				{
					return null;
				}

				feature.areLeaderboardsValid = !data.GetBoolStrict(Error);

				if (feature.areLeaderboardsValid)
				{
					if (!ParseLeagueLeaderboard(feature, leaguesData)
					|| !ParseFriendLeaderboard(feature, leaguesData))
					{
						return null;
					}
				}
			}
			catch (Exception e)
			{
				classLogger.Error("ParseGetUserLeaderboards", "Parse exception", "message=\"{0}\"", e.Message);
				return null;
			}

			return feature;
		}

		/// <summary>
		/// "bs" sets leaguesLeaderboardMax and "tier" sets the player's current tier, which is
		/// validated against the tiers ParseConfig has just filled in. An entry that fails to parse
		/// is dropped rather than failing the list. If several entries are marked as the user, the
		/// last one is kept.
		/// </summary>
		private bool ParseLeagueLeaderboard(LeaguesV2FeatureModel model, CheckableDictionary data)
		{
			List<LeaderboardPlayer> leaderboard = new List<LeaderboardPlayer>();

			try
			{
				CheckableDictionary leagueLeaderboardSection = data.GetDictionaryCheckableStrict(ResponseLeagueLeaderboard);

				model.leaguesLeaderboardMax = leagueLeaderboardSection.GetIntStrict(ResponseLeagueLeaderboardBucketSize);
				model.currentTierIndex = leagueLeaderboardSection.GetIntStrict(ResponseLeagueLeaderboardBucketTier);

				if (model.currentTierIndex < 0 || model.currentTierIndex >= model.tiers.Count)
				{
					classLogger.Error("ParseLeagueLeaderboard", "Invalid currentTierIndex", "tier={0} count={1}", model.currentTierIndex, model.tiers.Count);
					return false;
				}
				model.currentTier = model.tiers[model.currentTierIndex];

				// A missing "tr" defaults to -1, which equals UnknownIntervalTimeRemaining, so
				// intervalUnixEndTime stays at its unknown value. Otherwise the remaining time is
				// added to the current time: a current time of 1000000 seconds and "tr" = 3600
				// give an end time of 1003600.
				long timeRemaining = leagueLeaderboardSection.GetLong(ResponseLeagueLeaderboardBucketTimeRemaining, -1);
				if (timeRemaining != LeaguesV2FeatureModel.UnknownIntervalTimeRemaining)
				{
					model.intervalUnixEndTime = DateTime.UtcNow.ToUnixTimeInSeconds() + timeRemaining;
				}

				CheckableList players = leagueLeaderboardSection.GetArrayCheckableStrict(ResponseLeagueLeaderboardBucket);
				for (int i = 0, iEnd = players.Count; i < iEnd; ++i)
				{
					CheckableDictionary item = players.GetDictionaryCheckableStrict(i);

					LeaderboardPlayer player = ParseLeaderboardPlayer(model, item);
					if (player != null)
					{
						leaderboard.Add(player);
						if (player.isUser)
						{
							model.leagueLeaderboardUser = player;
						}
					}
				}
			}
			catch (Exception e)
			{
				classLogger.Error("ParseLeagueLeaderboard", "Parse exception", "message=\"{0}\"", e.Message);
				return false;
			}

			// The list is assigned only after every entry has been read, so an exception leaves
			// the model's list untouched.
			model.leagueLeaderboard = leaderboard;
			return true;
		}

		/// <summary>
		/// Same shape as the league leaderboard without bucket or tier data. "omitted" records
		/// whether the server left some friends out.
		/// </summary>
		private bool ParseFriendLeaderboard(LeaguesV2FeatureModel model, CheckableDictionary data)
		{
			List<LeaderboardPlayer> leaderboard = new List<LeaderboardPlayer>();

			try
			{
				CheckableDictionary friendLeaderboardSection = data.GetDictionaryCheckableStrict(ResponseFriendLeaderboard);

				model.friendsLeaderboardEntriesOmitted = friendLeaderboardSection.GetBoolStrict(ResponseFriendLeaderboardFriendsOmitted);

				CheckableList players = friendLeaderboardSection.GetArrayCheckableStrict(ResponseFriendLeaderboardFriends);
				for (int i = 0, iEnd = players.Count; i < iEnd; ++i)
				{
					CheckableDictionary item = players.GetDictionaryCheckableStrict(i);

					LeaderboardPlayer player = ParseLeaderboardPlayer(model, item);
					if (player != null)
					{
						leaderboard.Add(player);
						if (player.isUser)
						{
							model.friendsLeaderboardUser = player;
						}
					}
				}
			}
			catch (Exception e)
			{
				classLogger.Error("ParseFriendLeaderboard", "Parse exception", "message=\"{0}\"", e.Message);
				return false;
			}

			model.friendsLeaderboard = leaderboard;
			return true;
		}

		/// <summary>
		/// Each entry is identified by splitting its "z" string into snid and uid. If that fails,
		/// the entry is logged and dropped. The rank is read as an unsigned int and then cast to
		/// int. The tier is optional, and an out-of-range tier is logged but keeps the player,
		/// leaving player.tier as this method found it.
		/// </summary>
		private LeaderboardPlayer ParseLeaderboardPlayer(LeaguesV2FeatureModel model, CheckableDictionary data)
		{
			LeaderboardPlayer player = null;

			try
			{
				string snuidStr = data.GetStringStrict(ResponseLeaderboardUserSnuid); 
				Snid snid;
				Uid uid;
				bool isValidSnuid = SnidUid.SnidUidFromZid(snuidStr, out snid, out uid);
				if (!isValidSnuid)
				{
					classLogger.Error("ParseLeaderboardPlayer", "Failed to parse snuid", "snuid={0}", snuidStr);
					return null;
				}

				player = new LeaderboardPlayer(snid, uid);

				player.name = data.GetStringStrict(ResponseLeaderboardUserName);

				player.score = data.GetLongStrict(ResponseLeaderboardUserScore);
				player.ranking = (int)data.GetUnsignedIntStrict(ResponseLeaderboardUserRank);

				player.profilePictureUrl = data.GetStringStrict(ResponseLeaderboardUserUrl);

				if (data.Contains(ResponseLeaderboardUserTier))
				{
					int tier = data.GetIntStrict(ResponseLeaderboardUserTier);

					if (tier < 0 || tier >= model.tiers.Count)
					{
						classLogger.Error("ParseLeaderboardPlayer", "Invalid tier", "tier={0} count={1} snuid={2}", tier, model.tiers.Count, snuidStr);
					}
					else
					{
						player.tier = tier;
					}
				}
			}
			catch (Exception e)
			{
				classLogger.Error("ParseLeaderboardPlayer", "Parse exception", "message=\"{0}\"", e.Message);
				return null;
			}

			return player;
		}

		/// <summary>
		/// The tier array is read without the strict getter, and an empty array rejects the config.
		/// Tiers are stored only after every tier and flag has parsed, so a partial config never
		/// reaches the model. "rtl" defaults to true when absent.
		/// </summary>
		private bool ParseConfig(LeaguesV2FeatureModel model, CheckableDictionary data)
		{
			CheckableList tierDataCheckables = data.GetArrayCheckable(ResponseTierDataKey);
			if (tierDataCheckables.Count == 0)
			{
				classLogger.Error("ParseTierDescriptions", "No TierData");
				return false;
			}

			List<TierData> tierDatas = new List<TierData>();
			try
			{
				model.intervalId = data.GetStringStrict(ResponseIntervalId);

				for (int i = 0, iEnd = tierDataCheckables.Count; i < iEnd; ++i)
				{
					TierData tierData = new TierData();
					CheckableDictionary tierDataCheckable = tierDataCheckables.GetDictionaryCheckableStrict(i);
					tierData.tierName = tierDataCheckable.GetStringStrict(ResponseTierDataNameKey);
					tierData.localizedName = tierDataCheckable.GetStringStrict(ResponseTierDataLocalizedName);
					tierData.promotionCutoff = tierDataCheckable.GetIntStrict(ResponseTierDataPromotionCutoff);
					tierData.promotionTickets = tierDataCheckable.GetIntStrict(ResponseTierDataPromotionTickets);
					tierData.demotionCutoff = tierDataCheckable.GetIntStrict(ResponseTierDataDemotionCutoff);
					tierData.demotionTickets = tierDataCheckable.GetIntStrict(ResponseTierDataDemotionTickets);
					tierData.safeTickets = tierDataCheckable.GetIntStrict(ResponseTierDataSafeTickets);

					tierData.instantPromotionPointsGoal = tierDataCheckable.GetLongStrict(ResponseTierInstantPromotionPointsGoal);
					tierData.instantPromotionTickets = tierDataCheckable.GetIntStrict(ResponseTierInstantPromotionTickets);

					tierDatas.Add(tierData);
				}

				model.optStatus = data.GetBoolStrict(ResponseOptInOutKey);
				model.showLeagueCenterFTUE = data.GetBoolStrict(ResponseFTUEKey);
				model.lockedStatus = data.GetBoolStrict(ResponseLockedKey);
				model.autoRefreshInterval = data.GetLongStrict(ResponseAutoRefreshInterval);
				model.autoRefreshOnReturnToLobby = data.GetBool(ResponseRefreshOnReturnToLobby, true);
			}
			catch (Exception e)
			{
				classLogger.Error("ParseConfig", "Parse exception", "message=\"{0}\"", e.Message);
				return false;
			}

			model.tiers = tierDatas;
			return true;
		}

		/// <summary>
		/// The handle identifies the one pending refresh timer so that it can be cancelled. The
		/// request fields let a new request dispose of or cancel the previous one.
		/// </summary>
		private Handle autoRefreshHandle;
		private SetOptInOutRequest optInOutRequest;
		private AjaxResponseHandler optInOutHandler;
		private AjaxRequest updateRequest;
		#endregion Private Functions
	}

	/// <summary>
	/// Snapshot of one parsed response. tiers stays null until ParseConfig succeeds. currentTier
	/// and the user entries are set only when leaderboards were parsed.
	/// </summary>
	public class LeaguesV2FeatureModel
	{
		/// <summary>
		/// Sentinel for an unknown interval end. It also serves as the default passed for "tr" in
		/// ParseLeagueLeaderboard.
		/// </summary>
		public const long UnknownIntervalTimeRemaining = -1;

		public System.Collections.Generic.List<TierData> tiers;

		public int currentTierIndex;
		public TierData currentTier;

		public long intervalUnixEndTime;
		public string intervalId;
		public bool areLeaderboardsValid;

		public int leaguesLeaderboardMax;
		public bool friendsLeaderboardEntriesOmitted;
		public System.Collections.Generic.List<LeaderboardPlayer> leagueLeaderboard;
		public System.Collections.Generic.List<LeaderboardPlayer> friendsLeaderboard;

		public LeaderboardPlayer leagueLeaderboardUser;
		public LeaderboardPlayer friendsLeaderboardUser;

		public bool newState;

		public bool optStatus;
		public bool showLeagueCenterFTUE;
		public bool lockedStatus;
		public long autoRefreshInterval;
		public bool autoRefreshOnReturnToLobby;

		/// <summary>
		/// Starts both leaderboards empty, so that when the server flags an error and leaderboard
		/// parsing is skipped, readers see empty lists rather than null.
		/// </summary>
		public LeaguesV2FeatureModel()
		{
			intervalUnixEndTime = UnknownIntervalTimeRemaining;
			leagueLeaderboard = new List<LeaderboardPlayer>();
			friendsLeaderboard = new List<LeaderboardPlayer>();
		}
	}
}
