/*
 * Lobby card for hold'em quick play: it loads the PlayNow feature, or builds a default PlayNow if
 * loading fails, then loads the table list so PlayNow can supply buy-in, blinds, speed and player
 * count for the labels. Pressing play reports a click, sends the player to the edit screen when
 * their chips fall below the minimum buy-in, and otherwise joins a room through the active poker
 * session. Closing the edit popup reloads the table list so saved changes reach the labels and the
 * next join.
 */
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.PlayNow.Unity;
using Wellezo.Poker.Features.TableList;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.SmartLobby.UI;
using UnityEngine;

namespace Wellezo.Poker.UI.Screens
{
	public class HoldemCard : SmartLobbyCard
	{
		/// <summary>
		/// Raised at the start of every play action, before the chip check, so listeners also hear
		/// presses that end in the edit screen.
		/// </summary>
		public event PlayIconPressedHandler playIconPressed;

		public delegate void PlayIconPressedHandler();

		private const string BlindsLocKey = "tablestakes.blinds";

		[Tooltip("Button for Play Now")]
		public GameObject playNowButton;

		[Tooltip("Label to display the table blinds")]
		public UILabel blindsLabel;

		[Tooltip("Label to display the currently selected number of players")]
		public UILabel playerCountLabel;

		[Tooltip("Label to display the currently selected game speed")]
		public UILabel gameSpeedLabel;

		/// <summary>
		/// Stakes last read from PlayNow in SetTableStakes; zero and null defaults stand until the
		/// table list arrives.
		/// </summary>
		private long minBuyIn;
		private int playerCount;
		private string gameSpeed;
		private long smallBlind;
		private long bigBlind;

		private PlayNow playNow;
		private ICancelable playNowFeatureRequest = EmptyCancelable.Instance;
		private ICancelable tableListFeatureRequest = EmptyCancelable.Instance;

		//The edit table button highlight shine gameobject
		[SerializeField]
		[RequireField]
		public GameObject editTableButtonShine;

		//The panel containing the edit table button shine
		[SerializeField]
		[RequireField]
		public UIPanel editTableButtonPanel;

		//The UIButton component,used by the EditTableButtonShine script
		[SerializeField]
		[RequireField]
		public UIButton editButton;

		//The blank gameobject containing the widget as a child, used to position the tooltip
		[SerializeField]
		[RequireField]
		public GameObject editTableButtonTooltipAnchor;

		[SerializeField]
		[RequireField]
		public UIPanel holdemPanel;

		//The blank gameobject containing the widget as a child, used to position the tooltip
		[SerializeField]
		[RequireField]
		public GameObject playButtonTooltipAnchor;

		protected override void Awake()
		{
			base.Awake();
			//Disable the EditTableButtonShine in the Awake method. It will get enabled if applicable in the Init method of EditTableButtonShine script.
			editTableButtonShine.SetActive(false);

			cardName = "Holdem";

			// Whichever callback runs ends in LoadSavedPreferences, so playNow is set before
			// SetTableStakes uses it.
			playNowFeatureRequest = CasinoApp.instance.features.Request<PlayNow>(
				new System.Action<PlayNow>(this.PlayNowLoaded),
				new System.Action(this.PlayNowFailed),
				false);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			playNowFeatureRequest.Cancel();
			tableListFeatureRequest.Cancel();
		}

		private void PlayNowLoaded(PlayNow playNow)
		{
			this.playNow = playNow;
			LoadSavedPreferences();
		}

		private void PlayNowFailed()
		{
			Singleton<Log>.instance.Warning("Failed to load PlayNow feature in HoldemCard. Experiment possibly turned off. Defaulting to base PlayNow.");
			// Fallback PlayNow, initialized with null and then used exactly like a loaded one.
			playNow = new PlayNow();
			playNow.Initialize(null);
			LoadSavedPreferences();
		}

		private void LoadSavedPreferences()
		{
			// Each call issues a new table list request and replaces the stored handle that
			// OnDestroy cancels.
			tableListFeatureRequest = CasinoApp.instance.features.Request<TableListFeature>(
				(System.Action<TableListFeature>)SetTableStakes, false);
		}

		private void UpdateLabels()
		{
			if (blindsLabel != null)
			{
				// Both blinds are formatted as short currency and inserted into the localized
				// blinds string.
				blindsLabel.text = BlindsLocKey.ZLocalize(
					StringFormatUtility.FormatLongForShortCurrency(smallBlind, true, 1, 0, 0),
					StringFormatUtility.FormatLongForShortCurrency(bigBlind, true, 1, 0, 0));
			}
			if (playerCountLabel != null)
			{
				playerCountLabel.text = "" + playerCount;
			}

			if (gameSpeedLabel != null)
			{
				// Any speed other than normal (saved as the enum name "Normal"), null included,
				// shows the fast label.
				if (string.Equals(gameSpeed, "normal", System.StringComparison.OrdinalIgnoreCase))
				{
					gameSpeedLabel.text = gameSpeedNormal;
				}
				else
				{
					gameSpeedLabel.text = gameSpeedFast;
				}
			}
		}

		private void SetTableStakes(TableListFeature tableListFeature)
		{
			// All five values come from PlayNow given the table list; PlayNow is then told the
			// data was retrieved, and the labels refresh last.
			minBuyIn = playNow.MinBuyin(tableListFeature);
			smallBlind = playNow.SmallBlind(tableListFeature);
			bigBlind = playNow.BigBlind(tableListFeature);
			gameSpeed = playNow.GameSpeed(tableListFeature);
			playerCount = playNow.PlayerCount(tableListFeature);
			playNow.DataRetrieved(tableListFeature);

			//Update labels on the page
			UpdateLabels();
		}

		protected override void ExecutePlayAction()
		{
			if (playIconPressed != null) {
				playIconPressed();
			}
			PokerUserData pokerUser = CasinoApp.instance.user.userData as PokerUserData;
			AssertTrue(pokerUser != null, "PokerUserData was null", "LobbyCards", "Lobby");
			// The click counter carries the big blind, the player count and speed joined by a dash
			// (6 players gives 6- followed by the speed), and the player's chips.
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter("table", this.bigBlind.ToString(), "play_now", "holdem", this.playerCount + "-" + this.gameSpeed, null, "click", pokerUser.totalChips.ToString(), null);

			// Example: a minimum buy-in of 2000 with 1500 chips clears the shared starting flag
			// and opens the edit screen instead of joining.
			if (minBuyIn > pokerUser.totalChips)
			{
				SmartLobbyCard.isStartingPlay = false;
				//Play was pressed without enough chips, pop open the edit screen
				OnEditPressed();
				return;
			}

			PokerSession pokerSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
			AssertTrue(pokerSession != null, "PokerSession was null", "smartfox", "network", "holdem", "feature");
			if (pokerSession != null)
			{
				ILocalStorage localStorage = LocalStorage.instance;
				AssertTrue(localStorage != null, "LocalStorage.instance was null", "LobbyCards", "Lobby");
				// Per-user setting, true when never saved, chooses between buying in at max and a
				// plain join.
				if (localStorage.GetBoolForUser("holdem.BuyInForMax", true))
				{
					// Buy in at max seamless play
					JoinRoomAndBuyInAtMax(pokerSession, this.playerCount, this.smallBlind, this.bigBlind, this.gameSpeed);
				}
				else
				{
					// Regular play (moved over from the original x-button)
					JoinRoom(pokerSession, this.playerCount, this.smallBlind, this.bigBlind, this.gameSpeed);
				}
			}
		}

		/// <summary>
		/// Virtual so a subclass can change how a room is joined; no sub-game config is passed.
		/// </summary>
		protected virtual void JoinRoom(PokerSession session, int maxPlayers, long smallBlind, long bigBlind, string speed)
		{
			session.JoinRoom(maxPlayers, smallBlind, bigBlind, speed, (SubGameConfig)null);
		}

		protected virtual void JoinRoomAndBuyInAtMax(PokerSession session, int maxPlayers, long smallBlind, long bigBlind, string speed)
		{
			session.JoinRoomAndBuyInAtMax(maxPlayers, smallBlind, bigBlind, speed, null);
		}

		protected override string GetEditPopupName()
		{
			return SelectNewTableScript.GetHoldemSelectorPopupName();
		}

		/// <summary>
		/// Reloading after the base handling lets both the labels and the next join use stakes
		/// chosen in the edit popup.
		/// </summary>
		protected override void HandleEditPopupClosed()
		{
			base.HandleEditPopupClosed();

			// Load any changes that the player made.
			this.LoadSavedPreferences();
		}

		protected override bool HandleEditPressed()
		{
			PokerUserData pokerUser = CasinoApp.instance.user.userData as PokerUserData;
			AssertTrue(pokerUser != null, "PokerUserData was null", "LobbyCards", "Lobby");
			// Edit clicks are reported with the same fields as play clicks, under play_now_edit.
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter("table", this.bigBlind.ToString(), "play_now_edit", "holdem", this.playerCount + "-" + this.gameSpeed, null, "click", pokerUser.totalChips.ToString(), null);
			return true;
		}
	}
}
