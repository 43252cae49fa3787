/*
 * Shows a seated player's chat messages in a bubble over their chiclet for a set time. Awake
 * requests the chat and poker table features. When they load, the component listens for chat
 * messages and for every table state machine event. Seat number and seat manager arrive through
 * the SeatNumberListener overrides, in either order, and each one calls
 * TryConfigureSpeechBackground, which does nothing until both are present and seat setup is
 * complete. A message is shown only if bubbles are enabled, the sender is found at the table and
 * is not muted, and the sender sits in this bubble's seat; OnDestroy removes every subscription.
 */
using System.Globalization;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Chat;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.PlayerPreferences;
using Wellezo.Poker.Player;
using Wellezo.Poker.Table;
using Wellezo.Poker.UI.Screens;

namespace Wellezo.Poker.Unity.Table.PlayerChiclet
{
	/// <summary>
	/// Banner that let's player know when a player in their table has chatted, using generic chat speech.
	/// </summary>
	public class SpeechBubble : SeatNumberListener, IEventListener
	{
		private const string EllipsisLocKey = "chatwindow.ellipsis";

		private const string NewMessageEventKey = "NewText";

		#region Inspector Variables
		
		[SerializeField]
		[RequireField]
		private UILabel speechLabel;
		
		[RequireField]
		[SerializeField]
		private UISprite speechBackground;
		
		[RequireField]
		[SerializeField]
		private UISprite mainPlayerSpeechBackground;

		[SerializeField]
		[RequireField]
		private GameObject bubbleRoot;
		
		/// <summary>
		/// Delay passed to CasinoUtility.InvokeAfterDelay before the bubble is hidden again; Awake
		/// asserts that it is positive.
		/// </summary>
		[SerializeField]
		private long displayTime;

		/// <summary>
		/// Limit counted in text elements rather than chars, so an emoji made of a surrogate pair
		/// counts as one.
		/// </summary>
		[SerializeField]
		private int maxCharacterCount;

		#endregion Inspector Variables

		private SeatManager seatManager;

		/// <summary>
		/// -1 means no seat has been assigned yet, and TryConfigureSpeechBackground waits while it
		/// holds that value.
		/// </summary>
		private int seatNumber = -1;

		/// <summary>
		/// Starts as the empty cancelable, so OnDestroy can call Cancel even if Awake never
		/// replaced it.
		/// </summary>
		private ICancelable featureRequests = EmptyCancelable.Instance;
		
		#region Interface

		private void Awake()
		{
			AssertTrue(displayTime > 0, "Speech bubble display time is nonpositive.");
			AssertTrue(maxCharacterCount > 0, "Speech bubble max character count is nonpositive");

			// Both requests are combined into one handle so a single Cancel drops whichever
			// callback has not fired yet.
			featureRequests = CompositeCancelable.From(
				new ICancelable[]
				{
					CasinoApp.instance.features.Request<SmartfoxChat>(OnSmartfoxChatLoaded),
					CasinoApp.instance.features.Request<PokerTableFeature>(OnPokerTableFeatureLoaded)
				});
		}
	
		private void OnSmartfoxChatLoaded(SmartfoxChat chat)
		{
			chat.messageReceived += OnNewMessage;
		}

		private void OnPokerTableFeatureLoaded(PokerTableFeature tableFeature)
		{
			if (tableFeature == null || tableFeature.tableStateMachine == null)
			{
				Singleton<Log>.instance.Error("SpeechBubble encountered invalid table feature instance, could not subscribe to game events");
				return;
			}
			
			tableFeature.tableStateMachine.SubscribeToAllEvents(this);
		}

		public void OnGameEvent(string eventName, CheckableDictionary data)
		{
			// Table feature sends this when player sits down and is setup to be used
			if (eventName == "PokerOnUserSit")
			{
				TryConfigureSpeechBackground();
				return;
			}

			// Table feature sends this when a player stands up
			if (eventName == "PokerOnPlayerStand")
			{
				// The explicit -1 check matters: an unassigned bubble also holds -1, so without it
				// an event that lacks the key would hide that bubble.
				int playerStandingSeatNumber = data.GetInt("SeatNumber", -1);
				if (playerStandingSeatNumber == -1 || playerStandingSeatNumber != seatNumber)
				{
					return;
				}
				
				bubbleRoot.SetActive(false);
			}
		}
		
		private void OnDestroy()
		{
			featureRequests.Cancel();
			
			CasinoUtility.CancelInvokeByRequester(this);
			
			// Unsubscribing goes through the cached features, because the pending requests were
			// just canceled and only a feature that had already loaded could have been subscribed
			// to.
			CasinoApp.instance.features.InvokeOnCached(
				delegate(PokerTableFeature tableFeature)
				{
					if (tableFeature.tableStateMachine != null)
					{
						tableFeature.tableStateMachine.UnsubscribeFromAllEvents(this);
					}
					return;
				});

			CasinoApp.instance.features.InvokeOnCached(
				(SmartfoxChat chat) => chat.messageReceived -= OnNewMessage);

			CasinoUtility.CancelInvokeByRequester(this);

			if (seatManager != null)
			{
				seatManager.SetupStateChanged -= OnSetupStateChanged;
			}
		}
		
		#endregion Interface
		
		#region SeatNumberListener overrides

		public override void SetSeatNumber(int seatNumber)
		{
			this.seatNumber = seatNumber;
			TryConfigureSpeechBackground();
		}

		public override void SetSeatManager(SeatManager seatManager)
		{
			// Detaching from the previous manager first means a replaced manager can no longer
			// trigger reconfiguration of this bubble.
			if (this.seatManager != null)
			{
				this.seatManager.SetupStateChanged -= OnSetupStateChanged;
			}
			
			this.seatManager = seatManager;
			this.seatManager.SetupStateChanged += OnSetupStateChanged;
			TryConfigureSpeechBackground();
		}

		#endregion SeatNumberListener overrides

		#region Implementation

		private void OnSetupStateChanged(SeatManager.SetupState setupState)
		{
			if (setupState == SeatManager.SetupState.Complete)
			{
				TryConfigureSpeechBackground();
			}
		}

		private void TryConfigureSpeechBackground()
		{
			if (seatManager == null || !seatManager.setupComplete || seatNumber == -1)
			{
				return;
			}
			
			PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>(PokerTableFeature.FeatureKey);
			if (tableFeature != null)
			{
				// Relative seat 0 is the local player, who gets the separate background. Any other
				// seat uses the shared sprite, left unflipped on the left side of the table and
				// mirrored horizontally on the right.
				int relativeSeatNumber = seatManager.ConvertToRelativeSeatNumber(seatNumber);

				if (relativeSeatNumber == 0)
				{
					// Main player
					
					mainPlayerSpeechBackground.gameObject.SetActive(true);
					speechBackground.gameObject.SetActive(false);
				}
				else
				{
					// Other player
					
					mainPlayerSpeechBackground.gameObject.SetActive(false);
					speechBackground.gameObject.SetActive(true);

					if (tableFeature.IsSeatOnLeftSideOfTable(relativeSeatNumber))
					{
						speechBackground.flip = UIBasicSprite.Flip.Nothing;
					}
					else
					{
						speechBackground.flip = UIBasicSprite.Flip.Horizontally;
					}
				}
			}
		}

		private bool AreChatBubblesEnabled()
		{
			PlayerPreferencesFeature playerPreferencesFeature
				= PokerApp.instance.features.GetCached<PlayerPreferencesFeature>(PlayerPreferencesFeature.FeatureKey);
			// Returning true here makes bubbles visible whenever preferences cannot be read.
			if (playerPreferencesFeature == null)
			{
				// Default to speech bubbles being enabled if player preferences isn't available, so that players
				// don't think missing chat bubbles are bugs.
				
				Singleton<Log>.instance.Warning(
					$"{PlayerPreferencesFeature.FeatureKey} is not available. Defaulting to speech bubbles meter being on!");
				return true;
			}
			
			return playerPreferencesFeature.GetChatBubbleSetting();
		}
		
		private void OnNewMessage(MessageReceivedEventArgs eventArgs)
		{
			// The chat feature is needed for the mute check further down, so without it nothing is
			// shown.
			SmartfoxChat chatFeature = CasinoApp.instance.features.GetCached<SmartfoxChat>();
			if (chatFeature == null)
			{
				return;
			}

			bool isChatBubbleSettingOn = AreChatBubblesEnabled();
			if (!isChatBubbleSettingOn)
			{
				return;
			}
			
			PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>(PokerTableFeature.FeatureKey);
			if (tableFeature == null)
			{
				Singleton<Log>.instance.Warning("Table feature is invalid when chat message is received.");
				return;
			}
				
			PokerTableModel table = tableFeature.table;
			if (table == null)
			{
				Singleton<Log>.instance.Warning("Table data is invalid when chat message is received.");
				return;
			}

			PlayerData speakingPlayer = table.GetPlayerByChatId(eventArgs.senderId);
			if (speakingPlayer == null)
			{
				Singleton<Log>.instance.Warning("Sending player is invalid when chat message is received.");
				return;
			}

			// Muting is checked by the player's zid, not by the chat sender id from the event.
			if (chatFeature.IsUserMuted(speakingPlayer.zid))
			{
				return;
			}
			
			// Every bubble at the table receives every message, and only the one whose seat equals
			// the sender's seat index goes on to display it.
			int speakingPlayerSeatIndex = table.GetSeatIndexOfPlayer(speakingPlayer);
			
			if (speakingPlayerSeatIndex != seatNumber)
			{
				// This speech bubble is not attached to the sending player.
				return;
			}
			
			// SUCCESS! This speech bubble is attached to the player who just spoke, setup and display it.
			
			StringInfo messageInfo = new StringInfo(eventArgs.message);
			// For example, with maxCharacterCount 40, a 55-element message shows only its first 40
			// elements, and the truncated text has no ellipsis added.
			if (messageInfo.LengthInTextElements > maxCharacterCount)
			{
				speechLabel.text = messageInfo.SubstringByTextElements(0, maxCharacterCount);
			}
			else
			{
				speechLabel.text = eventArgs.message;
			}

			bubbleRoot.SetActive(true);

			// The hide is registered with this component as requester, so CancelInvokeByRequester
			// in OnDestroy drops it if the bubble is destroyed first.
			CasinoUtility.InvokeAfterDelay(
				this,
				displayTime,
				() => bubbleRoot.SetActive(false));
		}

		#endregion Implementation
	}
}
