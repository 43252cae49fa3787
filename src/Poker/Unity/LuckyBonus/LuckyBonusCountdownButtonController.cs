/*
 * Drives the lobby Lucky Bonus button, switching between a countdown showing the time left until
 * the next free spin and a ready state that plays an animation. The ready time is a static field
 * shared by every instance. It is seeded from a lever on first start and reset from each spin
 * result or user change. Update compares it to the clock each frame and sets the feature's
 * free-spin eligibility to match. Clicking reports a tracking counter and opens the popup named in
 * the inspector.
 */
using System;

using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;

using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.LuckyBonus;
using Wellezo.Poker.SmartLobby.UI;

using UnityEngine;

namespace Wellezo.Poker.Unity.LuckyBonus
{
	public class LuckyBonusCountdownButtonController : Behavior
	{
		private enum ButtonState
		{
			Ready,
			CountDown
		}

		private const string LuckyBonusTimeDeltaLever = "feature.UnifiedClient.TimeToNextLuckyBonus";
		private const string LeverName = "feature.UnifiedClient.ShowLuckyBonusButtonLever";
		private const string TimerFormat = "HH:mm:ss";

		private ButtonState state;
		/// <summary>
		/// Ticks of 0 means unset. DateTime.MinValue also has 0 ticks, so a lever with no positive
		/// delay leaves it unset, and the next Start reads the lever again.
		/// </summary>
		private static DateTime FreeSpinReadyTimeStamp;

		[RequireField]
		[SerializeField]
		private GameObject ReadyStateObject;

		[RequireField]
		[SerializeField]
		private GameObject CooldownStateObject;
		
		[RequireField]
		[SerializeField]
		private UILabel TimerLabel;

		[RequireField]
		[SerializeField]
		private UnityEngine.Animation LuckyBonusReadyAnimation;

		[RequireField]
		[SerializeField]
		protected string luckyBonusPopupName = "LuckyBonusPopup";

		public void Awake()
		{
			// Defaults to false, so the button hides when the lever is missing.
			bool isEnabled = CasinoApp.instance.levers.Get<bool>(LeverName, false);

			if(!isEnabled)
			{
				Hide();
			}
		}

		protected virtual void Start()
		{
			ShowCountDownState();

			if (FreeSpinReadyTimeStamp.Ticks == 0)
			{
				SetTimestampFromLever();
			}

			// Removing first keeps the handler from being attached twice.
			LuckyBonusFeature.luckyBonusOnSpinResult -= OnSpinResult;
			LuckyBonusFeature.luckyBonusOnSpinResult += OnSpinResult;

			CasinoApp.instance.userChanged -= OnUserChangedGetNewTimeStamp;
			CasinoApp.instance.userChanged += OnUserChangedGetNewTimeStamp;
		}

		public void Update()
		{
			if (state == ButtonState.CountDown)
			{
				var timeRemaining = FreeSpinReadyTimeStamp - DateTime.Now;
				var LBFeature = PokerApp.instance.features.GetCached<LuckyBonusFeature>("LuckyBonus");

				// With an unset timestamp (MinValue) the difference is far negative, so the first
				// frame goes straight to Ready.
				if (timeRemaining.TotalSeconds <= 0)
				{
					ShowFreeSpinReadyState();

					if(LBFeature != null)
					{
						LBFeature.isFreeSpinEligible = true;
					}
				}
				else
				{
					UpdateTimerDisplay();

					if(LBFeature != null)
					{
						LBFeature.isFreeSpinEligible = false;
					}
				}	
			}
		}

		public void OnDestroy()
		{
			UnsubscribeEvents();
		}

		protected virtual void UnsubscribeEvents()
		{
			LuckyBonusFeature.luckyBonusOnSpinResult -= OnSpinResult;
			CasinoApp.instance.userChanged -= OnUserChangedGetNewTimeStamp;
		}

		public void Hide()
		{
			UnsubscribeEvents();
			gameObject.SetActive(false);
		}

		public virtual void OnPress(bool isDown)
		{
			if (!CanShowLuckyBonusPopup(isDown))
			{
				return;
			}

			ShowLuckyBonusPopup();
		}

		protected virtual bool CanShowLuckyBonusPopup(bool buttonIsDown)
		{
			// OnPress fires on both press and release; the popup opens only on release, and never
			// while a lobby card is starting play.
			return !SmartLobbyCard.isStartingPlay && !buttonIsDown;
		}

		protected void ShowLuckyBonusPopup()
		{
			var userData = PokerApp.instance.user.userData as PokerUserData;

			string counter = ZTrackConst.Counter.lobby_button.ToString();
			string kingdom = ZTrackConst.Kingdom.lucky_bonus.ToString();
			// Reports the button's state name, Ready or CountDown.
			string phylum = state.ToString();
			string cash = userData != null ? userData.totalChips.ToString() : string.Empty;
			string family = DeviceInfo.currentDevice.appVersion.ToString();
			string genus = ZTrackConst.Genus.click.ToString();

			Singleton<ZTrackPhpWrapper>.instance.AppendCounter(counter, null, kingdom, phylum, cash, family, genus, null);
			Singleton<PopupManager>.instance.ShowPopup(this.luckyBonusPopupName);
		}

		private void SetFreeSpinTimeStamp(double timeRemainingDelta)
		{
			if (timeRemainingDelta > 0)
			{
				FreeSpinReadyTimeStamp = DateTime.Now.AddSeconds(timeRemainingDelta);
			}
		}

		private void UpdateTimerDisplay()
		{
			var timeRemaining = FreeSpinReadyTimeStamp - DateTime.Now;

			if (timeRemaining.TotalMilliseconds < 0d)
			{
				return;
			}
			
			// Turns the remaining span into a clock time for formatting; 90 seconds left shows
			// 00:01:30.
			TimerLabel.text = new DateTime(timeRemaining.Ticks).ToString(TimerFormat);
		}

		private void ShowFreeSpinReadyState()
		{
			state = ButtonState.Ready;
			// Setting the time to now gives it nonzero ticks, so a later instance's Start will not
			// reread the lever.
			FreeSpinReadyTimeStamp = DateTime.Now;
			ReadyStateObject.SetActive(true);
			CooldownStateObject.SetActive(false);

			if (LuckyBonusReadyAnimation != null)
			{
				LuckyBonusReadyAnimation.Play();
			}
		}

		private void ShowCountDownState()
		{
			state = ButtonState.CountDown;
			ReadyStateObject.SetActive(false);
			CooldownStateObject.SetActive(true);
		}

		public void OnSpinResult(double timeTillNextFreeSpin)
		{
			//-1d means that the resource could not be fetched. 
			if (timeTillNextFreeSpin == -1d)
			{
				return;
			}

			// Zero or negative delays keep the old time. The countdown state is still shown, and
			// Update flips it to Ready if that time has passed.
			SetFreeSpinTimeStamp(timeTillNextFreeSpin);
			UpdateTimerDisplay();
			ShowCountDownState();
		}

		private void SetTimestampFromLever()
		{
			FreeSpinReadyTimeStamp = DateTime.MinValue;

			var readyIn = CasinoApp.instance.levers.Get<double>(LuckyBonusTimeDeltaLever, -1d);
			SetFreeSpinTimeStamp(readyIn);
		}

		public void OnUserChangedGetNewTimeStamp(User oldUser, User newUser)
		{
			SetTimestampFromLever();
		}
	}
}
