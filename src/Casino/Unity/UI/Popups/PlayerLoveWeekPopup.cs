/*
 * Shows a seven-day event popup. InitializeFromData reads the payload and requests a
 * PlayerLoveWeekInstantFeature. FillPopupData then copies in the day, the share counts and the
 * grant flag, and shows one benefits tab, the chip amount and the progress bar. Button one either
 * opens a Facebook feed dialog or defers to the base popup. After a successful grant a pooled
 * chip-explosion effect plays, then the popup opens the feed for Facebook users or dismisses for
 * other users. Feed replies are tracked as a share or a close before dismissal, and dismissing on
 * day seven also creates a custom sale popup.
 */
using DarkTonic.MasterAudio;
using Wellezo.Casino.Auth;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Network;
using Wellezo.Casino.Scripts.UI.Popups.GenericPopup;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Unity.CustomSale;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class PlayerLoveWeekPopup : Wellezo.Casino.Scripts.UI.Popups.GenericPopup.GenericPopup
	{
		/// <summary>
		/// Holds the share-dialog fields read from the raw feed dictionary. A missing key leaves
		/// link and image null and the other three as empty strings. A present key whose value is
		/// not a string makes its cast throw.
		/// </summary>
		protected class FeedInformation
		{
			private string internalLink;
			private string internalImage;
			private string internalLinkName = string.Empty;
			private string internalDescription = string.Empty;
			private string internalCaption = string.Empty;

			public string link
			{
				get
				{
					return this.internalLink;
				}
			}

			public string image
			{
				get
				{
					return this.internalImage;
				}
			}

			public string linkName
			{
				get
				{
					return this.internalLinkName;
				}
			}

			public string description
			{
				get
				{
					return this.internalDescription;
				}
			}

			public string caption
			{
				get
				{
					return this.internalCaption;
				}
			}

			public FeedInformation(Dictionary<string, object> feedInfo)
			{
				if (feedInfo.ContainsKey("link"))
				{
					this.internalLink = (string)feedInfo["link"];
				}
				if (feedInfo.ContainsKey("image"))
				{
					this.internalImage = (string)feedInfo["image"];
				}
				if (feedInfo.ContainsKey("linkName"))
				{
					this.internalLinkName = (string)feedInfo["linkName"];
				}
				if (feedInfo.ContainsKey("description"))
				{
					this.internalDescription = (string)feedInfo["description"];
				}
				if (feedInfo.ContainsKey("caption"))
				{
					this.internalCaption = (string)feedInfo["caption"];
				}
			}
		}

		/// <summary>
		/// DayOne is pinned to 1, so DayTwo through DaySeven take 2 to 7. Unknown (-1) or any other
		/// value falls to the default branch of SetCurrentBenefitTab, and no tab is shown.
		/// </summary>
		public enum DayOfTheWeek
		{
			Unknown = -1,
			DayOne = 1,
			DayTwo,
			DayThree,
			DayFour,
			DayFive,
			DaySix,
			DaySeven
		}

		public const string LogChannel = "PLWPopup";

		public const string PayloadKey = "payload";

		public const string Cancelled = "cancelled";

		public const long InvalidGrantAmount = -1L;

		[RequireField]
		[SerializeField]
		private GameObject dayOneBenefitsTab;

		[SerializeField]
		[RequireField]
		private GameObject dayTwoBenefitsTab;

		[RequireField]
		[SerializeField]
		private GameObject dayThreeBenefitsTab;

		[SerializeField]
		[RequireField]
		private GameObject dayFourBenefitsTab;

		[SerializeField]
		[RequireField]
		private GameObject dayFiveBenefitsTab;

		[RequireField]
		[SerializeField]
		private GameObject daySixBenefitsTab;

		[RequireField]
		[SerializeField]
		private GameObject daySevenBenefitsTab;

		[SerializeField]
		[RequireField]
		private PlayerLoveWeekProgressBar progressBar;

		[RequireField]
		[SerializeField]
		private UILabel grantAmountLabel;

		[RequireField]
		[SerializeField]
		private float chipExplosionDurationInSeconds = 1f;

		[RequireField]
		[SerializeField]
		public const string ChipExplosionPrefabName = "VFX_Lucky_chip_win_mega";

		[SerializeField]
		[RequireField]
		public CreateCustomSalePopup customSalePopupCreator;

		[RequireField]
		[SerializeField]
		public const string ChipExplosionAudioName = "reel_stop";

		/// <summary>
		/// Stays null unless FillPopupData received raw feed info; CallFacebookFeed reads its
		/// fields.
		/// </summary>
		protected PlayerLoveWeekPopup.FeedInformation feedInfo;

		/// <summary>
		/// Together with isFacebookUser, decides whether button one opens the feed dialog or takes
		/// the base action.
		/// </summary>
		protected bool alreadyGranted;

		protected bool isFacebookUser;

		protected string facebookUid;

		protected int totalShares;

		protected int currentShares;

		protected float sharePercent;

		protected PlayerLoveWeekPopup.DayOfTheWeek currentDay;

		/// <summary>
		/// isFacebookUser becomes true only when the current user is a FacebookUser with a
		/// non-empty uid. A user who is not a FacebookUser returns early, keeping the empty uid and
		/// the default false flag.
		/// </summary>
		public override void Start()
		{
			base.Start();
			this.facebookUid = string.Empty;
			FacebookUser facebookUser = CasinoApp.instance.user as FacebookUser;
			if (facebookUser == null)
			{
				return;
			}
			this.facebookUid = facebookUser.userData.uid.uid;
			this.isFacebookUser = !string.IsNullOrEmpty(this.facebookUid);
		}

		/// <summary>
		/// An empty payload logs an error, dismisses and returns false. Otherwise the feature name
		/// is recorded and the feature is requested asynchronously. True is returned before any
		/// popup data exists, so the fields are filled later by callbacks.
		/// </summary>
		public override bool InitializeFromData(CheckableDictionary data)
		{
			JSONDictionary dictionaryCheckable = data.GetDictionaryCheckable<JSONDictionary>("payload");
			if (dictionaryCheckable.Count == 0)
			{
				Singleton<Log>.instance.Error("GenericPopupData.InitializeFromData: empty payload blob! Could not find an associated feature!");
				this.Dismiss();
				return false;
			}
			this.popupFeature = dictionaryCheckable.GetString(PopupFeatureKey, string.Empty);
			Singleton<Log>.instance.Channel(Channel, "Feature={0} received from unifiedMessaging", new object[]
			{
				this.popupFeature
			});
			CasinoApp.instance.features.Request<PlayerLoveWeekInstantFeature>(new Action<PlayerLoveWeekInstantFeature>(this.OnGenericPopupFeatureLoaded), new Action(this.OnGenericPopupFeatureFailed), false);
			return true;
		}

		/// <summary>
		/// Unsubscribes both handlers from the feature's success event before the base teardown, so
		/// a torn-down popup no longer receives data.
		/// </summary>
		protected override void OnGenericPopupFeatureLoadedForTeardown(GenericPopupInstantFeature instantFeature)
		{
			instantFeature.genericPopupOnDataLoadSuccess -= new GenericPopupInstantFeature.GenericPopupDataRetrievalSuccessHandler(this.SetGrantAmountLabel);
			instantFeature.genericPopupOnDataLoadSuccess -= new GenericPopupInstantFeature.GenericPopupDataRetrievalSuccessHandler(this.FillPopupData);
			base.OnGenericPopupFeatureLoadedForTeardown(instantFeature);
		}

		/// <summary>
		/// ResetDayTabs must run before SetCurrentBenefitTab so that at most one day tab ends up
		/// active. The label and progress bar read the fields copied just above, and the base call
		/// runs last.
		/// </summary>
		protected override void FillPopupData(GenericPopupData popupDataObject)
		{
			PlayerLoveWeekPopupData playerLoveWeekPopupData = popupDataObject as PlayerLoveWeekPopupData;
			this.alreadyGranted = playerLoveWeekPopupData.alreadyGranted;
			this.currentDay = playerLoveWeekPopupData.currentDay;
			this.totalShares = playerLoveWeekPopupData.shareGoal;
			this.currentShares = playerLoveWeekPopupData.currentShares;
			this.sharePercent = playerLoveWeekPopupData.sharePercent;
			Dictionary<string, object> rawFeedInfo = playerLoveWeekPopupData.rawFeedInfo;
			if (rawFeedInfo != null)
			{
				this.feedInfo = new PlayerLoveWeekPopup.FeedInformation(rawFeedInfo);
			}
			this.ResetDayTabs();
			this.SetCurrentBenefitTab();
			this.SetGrantAmountLabel(playerLoveWeekPopupData);
			this.InitializeProgressBar();
			base.FillPopupData(playerLoveWeekPopupData);
		}

		/// <summary>
		/// Hands the copied share state to the bar. The bar hides itself for users who are not
		/// Facebook users and on day seven.
		/// </summary>
		protected virtual void InitializeProgressBar()
		{
			this.progressBar.Initialize(this.totalShares, this.currentShares, this.sharePercent, this.isFacebookUser, this.currentDay);
		}

		/// <summary>
		/// Requests the "VFX_Lucky_chip_win_mega" prefab with button one's transform.
		/// PlayChipExplosion continues the flow once the pool returns an instance.
		/// </summary>
		protected override void OnGrantSuccess(AjaxResponse response)
		{
			base.OnGrantSuccess(response);
			BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, "VFX_Lucky_chip_win_mega", this.button1.transform, new PrefabLoadedHandler(this.PlayChipExplosion));
		}

		/// <summary>
		/// Stops the spinner and records a grant-failure tracking action with value 0, without
		/// calling the base handler.
		/// </summary>
		protected override void OnGrantFailure(AjaxResponse response)
		{
			this.StopLoadingSpinner();
			this.TrackAction(ZTrackConst.Genus.failure.ToString(), ZTrackConst.Class.grant_failure.ToString(), 0L);
		}

		/// <summary>
		/// A Facebook user who has already been granted gets a tracked share click and the feed
		/// dialog. Every other case goes to the base click handling.
		/// </summary>
		public override void OnButton1Clicked()
		{
			if (this.isFacebookUser && this.alreadyGranted)
			{
				this.TrackAction(ZTrackConst.Genus.click.ToString(), ZTrackConst.Family.share.ToString(), 0L);
				this.CallFacebookFeed();
			}
			else
			{
				base.OnButton1Clicked();
			}
		}

		/// <summary>
		/// On day seven the custom sale popup is created before the base dismissal builds its event
		/// arguments.
		/// </summary>
		protected override PopupDismissedEventArgs OnDismissed()
		{
			if (this.currentDay == PlayerLoveWeekPopup.DayOfTheWeek.DaySeven)
			{
				this.customSalePopupCreator.Create();
			}
			return base.OnDismissed();
		}

		protected virtual void SetCurrentBenefitTab()
		{
			switch (this.currentDay)
			{
			case PlayerLoveWeekPopup.DayOfTheWeek.DayOne:
				this.dayOneBenefitsTab.SetActive(true);
				break;
			case PlayerLoveWeekPopup.DayOfTheWeek.DayTwo:
				this.dayTwoBenefitsTab.SetActive(true);
				break;
			case PlayerLoveWeekPopup.DayOfTheWeek.DayThree:
				this.dayThreeBenefitsTab.SetActive(true);
				break;
			case PlayerLoveWeekPopup.DayOfTheWeek.DayFour:
				this.dayFourBenefitsTab.SetActive(true);
				break;
			case PlayerLoveWeekPopup.DayOfTheWeek.DayFive:
				this.dayFiveBenefitsTab.SetActive(true);
				break;
			case PlayerLoveWeekPopup.DayOfTheWeek.DaySix:
				this.daySixBenefitsTab.SetActive(true);
				break;
			case PlayerLoveWeekPopup.DayOfTheWeek.DaySeven:
				this.daySevenBenefitsTab.SetActive(true);
				break;
			default:
				Singleton<Log>.instance.Error("PlayerLoveWeekePopup.SetCurrentBenefits tab handed unknown day={0}! No benefits tab will be activated!", new object[]
				{
					this.currentDay.ToString()
				});
				break;
			}
		}

		/// <summary>
		/// The feed fields fill the dialog, the four remaining string arguments are empty, and the
		/// reply goes to OnFacebookFeedResponse.
		/// </summary>
		private void CallFacebookFeed()
		{
			FB.Feed(this.facebookUid, this.feedInfo.link, this.feedInfo.linkName, this.feedInfo.caption, this.feedInfo.description, this.feedInfo.image, string.Empty, string.Empty, string.Empty, string.Empty, null, new global::Facebook.FacebookDelegate(this.OnFacebookFeedResponse));
		}

		/// <summary>
		/// A view is tracked for every reply. A null result or an error logs, dismisses and tracks
		/// nothing more. Otherwise the reply text is parsed: a null or empty object, or one with a
		/// "cancelled" key, counts as close, and any other non-empty object counts as share. For
		/// example {"cancelled":true} is tracked as close.
		/// </summary>
		private void OnFacebookFeedResponse(FBResult result)
		{
			this.TrackPopupShareEngagement(ZTrackConst.Genus.view);
			if (result == null)
			{
				Singleton<Log>.instance.Error("FB.Feed returned a null result");
				base.Dismiss();
				return;
			}
			if (result.Error != null)
			{
				Singleton<Log>.instance.Error("FB.Feed returned an error:\"{0}\"", new object[]
				{
					result.Error
				});
				base.Dismiss();
				return;
			}
			ZTrackConst.Genus userAction = ZTrackConst.Genus.share;
			Dictionary<string, object> dictionary = Json.Deserialize(result.Text) as Dictionary<string, object>;
			if (dictionary == null || dictionary.Count <= 0 || dictionary.ContainsKey("cancelled"))
			{
				userAction = ZTrackConst.Genus.close;
			}
			this.TrackPopupShareEngagement(userAction);
			base.Dismiss();
		}

		/// <summary>
		/// Shows chipsToGrant in dollar currency format. It is also subscribed as a data handler,
		/// per the teardown above.
		/// </summary>
		protected virtual void SetGrantAmountLabel(GenericPopupData popupData)
		{
			this.grantAmountLabel.text = StringFormatUtility.FormatLongForDollarCurrency(popupData.chipsToGrant, true);
		}

		/// <summary>
		/// Hides all seven tabs so a refill cannot leave an earlier day's tab visible.
		/// </summary>
		protected virtual void ResetDayTabs()
		{
			this.dayOneBenefitsTab.SetActive(false);
			this.dayTwoBenefitsTab.SetActive(false);
			this.dayThreeBenefitsTab.SetActive(false);
			this.dayFourBenefitsTab.SetActive(false);
			this.dayFiveBenefitsTab.SetActive(false);
			this.daySixBenefitsTab.SetActive(false);
			this.daySevenBenefitsTab.SetActive(false);
		}

		/// <summary>
		/// With a prefab, the effect is activated, the "reel_stop" sound plays, and the coroutine
		/// takes over the follow-up. With a null prefab it logs a warning and opens the feed right
		/// away for Facebook users; other users get no further action from this method.
		/// </summary>
		public void PlayChipExplosion(GameObject requestedPrefab)
		{
			if (requestedPrefab != null)
			{
				requestedPrefab.SetActive(true);
				MasterAudio.PlaySoundAndForget("reel_stop", 1f, null, 0f, null);
				base.StartCoroutine(this.WaitAndDismissOrLoadFBFeed());
				return;
			}
			Singleton<Log>.instance.Warning("PlayerLoveWeekPopup received a null prefab when requesting {0}, user will not see the chip explosion.", new object[]
			{
				"VFX_Lucky_chip_win_mega"
			});
			if (this.isFacebookUser)
			{
				this.CallFacebookFeed();
			}
		}

		/// <summary>
		/// WaitForSeconds uses scaled time, so with the default of 1 second and Time.timeScale 0.5
		/// the wait lasts about 2 real seconds.
		/// </summary>
		private IEnumerator WaitAndDismissOrLoadFBFeed()
		{
			yield return new WaitForSeconds(this.chipExplosionDurationInSeconds);
			if (this.isFacebookUser)
			{
				this.CallFacebookFeed();
			}
			else
			{
				base.Dismiss();
			}
			yield break;
		}

		/// <summary>
		/// Sends one social report with a fixed counter, kingdom, phylum and class; only the genus
		/// varies per call.
		/// </summary>
		private void TrackPopupShareEngagement(ZTrackConst.Genus userAction)
		{
			new ZTrackReport().CounterStrict(ZTrackConst.Counter.social).KingdomStrict(ZTrackConst.Kingdom.feed_share).PhylumStrict(ZTrackConst.Phylum.FB_Share_Dialog).ClassStrict(ZTrackConst.Class.lobby).GenusStrict(userAction).Report();
		}
	}
}
