/*
 * Lobby card for the Shootout mode. It loads the Shootout feature to fill the buy-in or
 * first-place payout labels, then routes a play press to FindShootoutTournament when the user has
 * enough chips, and opens the ShootoutPlayNowPopup otherwise. If the feature has not arrived when
 * the player presses play, it is requested again and the play path resumes from the reload
 * callback; RetrieveDataAndOpenPopup likewise reloads it before opening the edit popup. When the
 * mode is disabled, non-Facebook users are offered a popup that logs them out and continues into a
 * Facebook login.
 */
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Tracking.ZTrack.Tracker;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.Shootout;
using Wellezo.Poker.SmartLobby.UI;

namespace Wellezo.Poker.UI.Screens
{
	public class ShootoutCard : SmartLobbyCard
	{
		private const string FacebookUpgradeTitleKey = "shootoutLobbyCard.popup.facebook.title";
		private const string FacebookUpgradeBodyKey = "shootoutLobbyCard.popup.facebook.body";
		private const string FacebookUpgradeButtonKey = "shootoutLobbyCard.popup.facebook.connetButton";

		private ShootoutFeature feature = null;
		/// <summary>
		/// Label keys indexed by currentRound minus one: round 1 shows the buy-in text, and rounds
		/// 2 and 3 show their round names.
		/// </summary>
		private string[] roundKeys = new string[] { "lobbycard.buyIn", "shootoutHelp.roundTwo", "shootoutHelp.roundThree" };

		public UILabel labelReference;

		[SerializeField]
		private UILabel buyInLabel = null;
		[SerializeField]
		private GameObject firstPlaceImage = null;

		/// <summary>
		/// Empty placeholder so OnDestroy can call Cancel even when Start returned early for a
		/// non-Facebook user.
		/// </summary>
		private ICancelable shootoutFeatureRequest = EmptyCancelable.Instance;

		protected override void Awake()
		{
			base.Awake();

			cardName = "Shootout";
		}
		
		private void Start()
		{
			User user = CasinoApp.instance.user;
			// A missing user, user data or network id, or a network id other than Facebook, leaves
			// the prefab's labels untouched and requests no feature.
			if( user == null
				|| user.userData == null
				|| user.userData.snid == null
				|| user.userData.snid.snid != (int)SNID.Facebook )
			{
				return;
			}

			if( labelReference != null )
			{
				labelReference.text = string.Empty;
			}

			if( buyInLabel != null )
			{
				buyInLabel.text = string.Empty;
			}

			if( firstPlaceImage != null )
			{
				firstPlaceImage.SetActive(false);
			}

			// Labels are blanked and the first-place image hidden first, so stale values do not
			// show until ShootoutFeatureLoaded fills them.
			shootoutFeatureRequest = CasinoApp.instance.features.Request<ShootoutFeature>( ShootoutFeatureLoaded ) ;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			shootoutFeatureRequest.Cancel();
		}
		
		private void ShootoutFeatureLoaded( ShootoutFeature feature )
		{
			// Without labelReference the feature is stored but the labels are not updated.
			this.feature = feature;

			if( labelReference == null )
			{
				return;
			}

			UpdateBuyInLabels();
		}
		
		/// <summary>
		/// A Facebook user reaching this path is logged as an error. Other users get a one-button
		/// popup whose button subscribes LogoutHandler before logging the user out, so the handler
		/// sees that logout.
		/// </summary>
		protected override void ExecuteGameModeDisabledAction()
		{
			if( CasinoApp.instance.user is FacebookUser )
			{
				Log.instance.Error("ShootoutCard::ExecuteGameModeDisabledAction: Shootout is not supported but current user is Facebook user!");
				return;
			}

			PopupFactory.instance.CreateOneButtonPopup(
				FacebookUpgradeTitleKey.ZLocalize(),
				FacebookUpgradeBodyKey.ZLocalize(),
				FacebookUpgradeButtonKey.ZLocalize(),
				delegate(GameObject popupObj)
				{
					AssertTrue(popupObj != null, "Failed to create OneButtonPopup", "Shootout", "LobbyCard", "lobby", "popup");
					OneButtonPopup popup = popupObj.GetComponent<OneButtonPopup>();
					AssertTrue(popup != null, "Failed to find OneButtonPopup component on popupObj", "Shootout", "LobbyCard", "lobby", "popup");
					popup.buttonClicked += delegate()
						{
							AssertTrue( CasinoApp.instance.user != null, "CasinoApp.instance.user was null", "Shootout", "LobbyCard", "lobby", "popup");
							CasinoApp.instance.user.logout += this.LogoutHandler;
							CasinoApp.instance.user.LogOut( User.LogoutReason.UserRequested );
						};
				});
		}

		/// <summary>
		/// Unsubscribes itself so it handles a single logout, starts the lobby auth flow, then
		/// defers the Facebook login to the next frame.
		/// </summary>
		private void LogoutHandler( User user, User.LogoutReason reason )
		{
			user.logout -= this.LogoutHandler;
			Singleton<PokerRouter>.instance.BeginAuthFlow(AuthFlowTracker.AuthFlowSource.Lobby);
			CasinoUtility.InvokeOnNextFrame(this,
				delegate
				{
					Singleton<PokerRouter>.instance.LoginFacebookUser();
				});
		}

		protected override void ExecutePlayAction()
		{
			// A press made before the feature arrives is not dropped: the feature is requested
			// again, and ShootoutFeatureReloadedGoToTournament resumes the play path.
			if(feature == null)
			{
				Singleton<Log>.instance.Error("ShootoutFeature has not been loaded yet!  Retrying...");
				RetrieveDataAndGoToTournament();
				return;
			}

			CheckUserDataAndGoToShootout();
		}

		protected void CheckUserDataAndGoToShootout()
		{
			PokerUserData userData = CasinoApp.instance.user.userData as PokerUserData;
			AssertTrue (userData != null, "PokerUserData was null", "Shootout", "LobbyCard", "lobby");

			ShootoutConfig.SetupData setupData = feature.shootoutConfig.setupData;
			// When the entry costs more than the user's chips, the play start flag is cleared and
			// the edit popup opens instead of routing to a tournament.
			if (setupData.shootoutEntryAmount > userData.totalChips)
			{
				SmartLobbyCard.isStartingPlay = false;
				OnEditPressed();
				return;
			}

			ZTrackPhpWrapper.instance.AppendCounter (
				"table",
				null,
				"play_now",
				"shootout",
				feature.shootoutConfig.userData.currentRound.ToString (),
				null,
				"click",
				userData.totalChips.ToString ());
			Singleton<PokerRouter>.instance.RequestDestination("FindShootoutTournament", new CheckableDictionary(new Dictionary<string,object>{{"id", feature.shootoutConfig.id}}));
		}
		
		protected override string GetEditPopupName()
		{
			return "ShootoutPlayNowPopup";
		}

		protected override bool HandleEditPressed ()
		{
			bool abortZTrack = false;
			
			string name = "table";
			string assetKey = null;
			string family = "play_now_edit";
			string parentContext = "shootout";
			string gamemode = null;
			string page = null;
			string action = "click";
			string gameplay = null;
			
			// Missing feature data or a non-poker user makes the click report as a failed tracking
			// call. The return value then tells the caller that tracking did not go through.
			if( feature == null
				|| feature.shootoutConfig == null )
			{
				Singleton<Log>.instance.Error("ShootoutFeature has not been loaded yet!");
				abortZTrack = true;
			}
			else
			{
				gamemode = feature.shootoutConfig.userData.currentRound.ToString();
			}
			
			if( CasinoApp.instance.user == null
				|| ! ( CasinoApp.instance.user.userData is PokerUserData ) )
			{
				abortZTrack = true;
			}
			else
			{
				gameplay = (CasinoApp.instance.user.userData as PokerUserData).totalChips.ToString();
			}
			
			if( abortZTrack )
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(name, assetKey, family, parentContext, gamemode, page, action);							
			}
			else
			{
				ZTrackPhpWrapper.instance.AppendCounter(name, assetKey, family, parentContext, gamemode, page, action, gameplay);
			}
			
			//returns true if ztrack should succeed, false if it should fail
			return !abortZTrack;
		}

		protected override void RetrieveDataAndOpenPopup()
		{
			PopupFactory.instance.CreateAndShowLoadingOverlay();
			CasinoApp.instance.features.Request<ShootoutFeature>( ShootoutFeatureReloaded );
		}

		protected void RetrieveDataAndGoToTournament()
		{
			CasinoApp.instance.features.Request<ShootoutFeature>( ShootoutFeatureReloadedGoToTournament );
		}

		/// <summary>
		/// Stores the reloaded feature, opens the ShootoutPlayNowPopup and refreshes the labels.
		/// The loading overlay was shown beforehand by RetrieveDataAndOpenPopup.
		/// </summary>
		private void ShootoutFeatureReloaded( ShootoutFeature feature )
		{
			ShootoutFeatureLoaded(feature);
			CreateSettingsPopup(GetEditPopupName());
			if( labelReference != null )
			{
				UpdateBuyInLabels();
			}
		}

		private void ShootoutFeatureReloadedGoToTournament( ShootoutFeature feature )
		{
			ShootoutFeatureLoaded(feature);
			CheckUserDataAndGoToShootout();
		}
		
		/// <summary>
		/// Example: currentRound 2 gives index 1, so the label shows the first entry of round two's
		/// payout list, the first-place image appears, and buyInLabel shows the round-two key.
		/// currentRound 1 gives index 0, which shows the entry amount and the buy-in key.
		/// </summary>
		private void UpdateBuyInLabels()
		{
			int roundIndex = feature.shootoutConfig.userData.currentRound - 1;
			if(roundIndex > 0)
			{
				labelReference.text = StringFormatUtility.FormatLongForShortCurrency((long)(feature.shootoutConfig.setupData.shootoutPayouts [roundIndex] [0]));

				if( firstPlaceImage != null )
				{
					firstPlaceImage.SetActive(true);
				}
			}
			else
			{
				labelReference.text = StringFormatUtility.FormatLongForShortCurrency(feature.shootoutConfig.setupData.shootoutEntryAmount);
			}

			if( buyInLabel != null )
			{
				buyInLabel.text = roundKeys[roundIndex].ZLocalize();
			}
		}
	}
}
