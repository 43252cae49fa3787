/*
 * Runs the lucky bonus slot popup in two modes chosen by the popup's FSM state: "Normal" for a
 * free spin, and any other state, shown as "Mega", for a paid spin that costs goldAmount gold.
 * SetupUI hands machine info to the reel container, and luckyBonusPopupLoaded is raised once the
 * reels are loaded. Spin asks the feature for a result and starts the reels. The feature's static
 * spin-result event then schedules ShowSpinResult, which stops the reels on the returned symbols,
 * writes winnings into the multiplier FSM and fires the win events. Paytable retries and failure
 * popups are routed through feature events, and ZTrack counters record view, spin, win and close.
 */
#define CASINO_LOG

using UnityEngine;
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Wellezo.Casino;
using Wellezo.Poker.Slots.Common.UI;
using Wellezo.Poker.Slots.Common.Model;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Unity;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.LuckyBonus;

namespace Wellezo.Poker.UI.Popups
{
	[RequireComponent(typeof(LuckyBonusCustomLoad))]
	public class LuckyBonusPopup : global::Wellezo.Casino.Unity.UI.Popups.Popup
	{
		public delegate void LuckyBonusPopupLoadedHandler(LuckyBonusPopup luckyBonus);
		public event LuckyBonusPopupLoadedHandler luckyBonusPopupLoaded;

		[SerializeField] private SlotsReelContainer reelContainer;
		[SerializeField] private PlayMakerFSM multiplierFsm;
		[SerializeField] private UILabel bannerLabel;
		[SerializeField] private UILabel totalChipsLabel;
		[SerializeField] private UILabel goldLabel;

		[SerializeField] private UIImageButton buyMoreButton;
		[SerializeField] private UIImageButton payTableButton;
		[SerializeField] private PlayMakerFSM spinLever;

		/// <summary>
		/// isPayoutVisible stops a second paytable from opening, isSpinning blocks the buy page
		/// during a spin, and isDisplayingError keeps to one error popup at a time.
		/// </summary>
		private bool isPayoutVisible = false;
		private bool isSpinning = false;
		private bool isDisplayingError = false;

		private SlotMachineInfo machineInfo;
		
		/// <summary>
		/// FSM event names sent to fsm and multiplierFsm.
		/// </summary>
		public const string SwitchToMegaLuckyBonus = "SwitchToMega";

		public const string WinEvent = "Win";
		public const string PayTableEvent = "PayTable";
		public const string DisplayMultiplier = "DisplayMultiplier";
		public const string HideMultiplier = "HideMultiplier";

		/// <summary>
		/// Names of FsmInt variables in multiplierFsm that ShowSpinResult writes.
		/// </summary>
		public const string TotalWinnings = "totalWinnings";
		public const string WinningsMultiplier = "actualMultiplier";
		public const string RemainingSpins = "remainingLuckyBonusSpins";
		
		/// <summary>
		/// Localization keys passed through ZLocalize.
		/// </summary>
		public const string FreeSpinReadyBannerKey = "slots.free_spin.ready";
		public const string GoodLuckyBannerKey = "slots.good_luck";
		public const string WinToUpBannerKey = "slots.win.150";

		public const int DefaultGoldAmount = 2;
		private const string ZtrackCounterFlow					= "flow";
		private const string ZtrackKingdomPopupDialog			= "popup_dialog";
		private const string ZtrackClassLuckyBonusFree			= "lucky_bonus_free";
		private const string ZtrackClassLuckyBonusPaid			= "lucky_bonus_paid";
		private const string ZtrackFamilyWon					= "won";
		private const string ZtrackGenusView					= "view";
		private const string ZtrackGenusClose            		= "close";
		private const string ZtrackGenusSpin					= "spin";
		
		/// <summary>
		/// Timing used by OnSpinResult and ShowSpinResult. ReelOffset is passed unchanged to
		/// StopMachineAtSymbols.
		/// </summary>
		public int SlotSpinTimeInMilliSeconds = 3000;
		public float ReelDelayTimeFloat = 0.5f;
		public int ReelOffset = -1;
		public int winAnimationDelayInMilliseconds = 600;

		/// <summary>
		/// Gold charged per paid spin; SetGoldAmount can change it.
		/// </summary>
		private int goldAmount = DefaultGoldAmount;

		public void Awake()
		{
			Wellezo.Casino.Unity.Behavior.AssertTrue(reelContainer != null, "Reel Container in Lucky Bonus is null!");
			Wellezo.Casino.Unity.Behavior.AssertTrue(multiplierFsm != null, "The multiplierFSM in Lucky Bonus is null!");
			Wellezo.Casino.Unity.Behavior.AssertTrue(bannerLabel != null, "The Banner Label in Lucky Bonus is null!");
			Wellezo.Casino.Unity.Behavior.AssertTrue(totalChipsLabel != null, "The total chips label in Lucky Bonus is null!");
			Wellezo.Casino.Unity.Behavior.AssertTrue(goldLabel != null, "The gold label in Lucky Bonus is null!");
			Wellezo.Casino.Unity.Behavior.AssertTrue(buyMoreButton != null, "The buyMoreButton in Lucky Bonus is null!");
			Wellezo.Casino.Unity.Behavior.AssertTrue(payTableButton != null, "The payTableButton in Lucky Bonus is null!");
			Wellezo.Casino.Unity.Behavior.AssertTrue(spinLever != null, "The spinLever FSM in Lucky Bonus is null!");
		}
		
		public override void OnDestroy()
		{
			base.OnDestroy();
			// The spin-result event is static and would otherwise keep calling this destroyed
			// instance.
			LuckyBonusFeature.luckyBonusOnSpinResult -= this.OnSpinResult;
			LuckyBonusFeature luckyBonusFeature = PokerApp.instance.features.GetLoadedFeature<LuckyBonusFeature>("LuckyBonus");
			if (luckyBonusFeature != null)
			{
				luckyBonusFeature.luckyBonusOnRetryPaytable -= this.ShowPayTablePopup;
				luckyBonusFeature.luckyBonusOnFailurePopup -= this.OnDisplayPaytableError;
			}
			if (reelContainer != null)
			{
				reelContainer.reelContainerLoaded -= OnReelContainerLoaded; 
			}
			if (global::Wellezo.Casino.Unity.BehaviorSingleton<AssetManager>.IsInstanceValid())
			{
				global::Wellezo.Casino.Unity.BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(this);
			}
			CasinoUtility.CancelInvokeByRequester(this);
		}
		
		public void SetupUI(SlotMachineInfo slotMachineInfo, LuckyBonusFeature luckyBonusFeature)
		{
			machineInfo = slotMachineInfo;
			// The checks below use the registry's loaded instance, not the luckyBonusFeature
			// parameter.
			LuckyBonusFeature cachedLuckyBonusFeature = PokerApp.instance.features.GetLoadedFeature<LuckyBonusFeature>("LuckyBonus");

			if (reelContainer != null)
			{
				// Unsubscribe and subscribe
				reelContainer.reelContainerLoaded -= OnReelContainerLoaded;
				reelContainer.reelContainerLoaded += OnReelContainerLoaded;

				// Starts loading the reels; reelContainerLoaded later leads to
				// OnReelContainerLoaded.
				reelContainer.SetMachineInfo(machineInfo);
			}
			else
			{
				Singleton<Log>.instance.Warning("LuckyBonusReelContainer is null! Please set it");
			}
			
			if (CasinoApp.instance.user == null)
			{
				Singleton<Log>.instance.Error("App user is null!");
				Dismiss();
				return;
			}
			
			PokerUserData userData = CasinoApp.instance.user.userData as PokerUserData;
			if (userData == null)
			{
				Singleton<Log>.instance.Error("App userData is null!");
				Dismiss();
				return;
			}
			
			goldLabel.text = userData.gold.ToString();
			bannerLabel.text = FreeSpinReadyBannerKey.ZLocalize();

			// Without basic data from the backend the popup dismisses itself. A missing feature
			// also dismisses.
			if (cachedLuckyBonusFeature != null)
			{
				if (!cachedLuckyBonusFeature.hasReceivedBasicData)
				{
					Singleton<Log>.instance.Error("Did not receive basic Lucky Bonus data from backend endpoint!");
					Dismiss();
					return;
				}
			}
			else
			{
				Singleton<Log>.instance.Error("Failed to load LuckyBonus feature.");
				Dismiss();
			}
		}
		
		public void TryShowMegaLuckyBonus()
		{
			LuckyBonusFeature cachedLuckyBonusFeature = PokerApp.instance.features.GetLoadedFeature<LuckyBonusFeature>("LuckyBonus");
			
			if (cachedLuckyBonusFeature == null)
			{
				Singleton<Log>.instance.Error("TryShowMegaLuckyBonus failed to load because the feature was not yet loaded");
				return;
			}
			
			// Switches to Mega only when no free spin is available and no chips have been won this
			// session. OnClose resets that total.
			if (!cachedLuckyBonusFeature.isFreeSpinEligible && cachedLuckyBonusFeature.totalChipsWon == 0)
			{
				fsm.Fsm.Event(SwitchToMegaLuckyBonus);
				multiplierFsm.Fsm.Event(SwitchToMegaLuckyBonus);
				SetupMegaUI();
			}
		}

		public void SetupMegaUI()
		{
			bannerLabel.text = WinToUpBannerKey.ZLocalize();
		}
		
		public bool CanAffordToSpin()
		{
			LuckyBonusFeature cachedLuckyBonusFeature = PokerApp.instance.features.GetLoadedFeature<LuckyBonusFeature>("LuckyBonus");
			
			// In Normal mode, affording a spin means being eligible for a free spin. In any other
			// state it is a gold check: gold 5 with goldAmount 2 returns true, gold 1 returns
			// false.
			if (fsm.ActiveStateName == "Normal" && cachedLuckyBonusFeature == null)
			{
				OnDisplayPaytableError();
				return false;
			}
			else if (fsm.ActiveStateName == "Normal" && cachedLuckyBonusFeature != null)
			{
				return cachedLuckyBonusFeature.isFreeSpinEligible;
			}

			User user = CasinoApp.instance.user;
			PokerUserData userData = (user != null) ? user.userData as PokerUserData : null;

			if (user == null || userData == null)
			{
				OnDisplayPaytableError();
				return false;
			}
			return (userData.gold >= goldAmount);
		}
		
		public void Spin()
		{
			bool shouldSendFailureZTrack = false;
			string ztrackCounterFlow		= ZtrackCounterFlow;
			string ztrackPhylum				= null;
			string ztrackKingdom			= ZtrackKingdomPopupDialog;
			string ztrackClass				= null;
			string ztrackFamily				= null;
			string ztrackGenus				= ZtrackGenusSpin;
			int quantity					= 0;

			// Cleared in ShowSpinResult; while it is true, ShowBuyPage does nothing.
			isSpinning = true;
			LuckyBonusFeature cachedLuckyBonusFeature = PokerApp.instance.features.GetLoadedFeature<LuckyBonusFeature>("LuckyBonus");

			if (cachedLuckyBonusFeature == null)
			{
				shouldSendFailureZTrack = true;
			}
			else
			{
				// Removing first keeps one subscription. OnSpinResult unhooks itself after the
				// first result.
				LuckyBonusFeature.luckyBonusOnSpinResult -= this.OnSpinResult;
				LuckyBonusFeature.luckyBonusOnSpinResult += this.OnSpinResult;

				if (fsm.ActiveStateName == "Normal")
				{
					cachedLuckyBonusFeature.SpinFreeSlot();
				}
				else
				{
					quantity = goldAmount;
					cachedLuckyBonusFeature.SpinPaidSlot(goldAmount);

					// The gold label is lowered at once: text "10" with goldAmount 2 becomes "8".
					// ShowSpinResult later overwrites it with userData.gold. Convert.ToInt64
					// throws if the label text is not a number.
					long currLabelValue = Convert.ToInt64(goldLabel.text);
					currLabelValue -= goldAmount;
					goldLabel.text = currLabelValue.ToString();
				}
			}

			// Paid spins also record the gold spent as the family field.
			if (fsm.ActiveStateName == "Normal")
			{
				ztrackClass = ZtrackClassLuckyBonusFree;
			}
			else
			{
				ztrackClass = ZtrackClassLuckyBonusPaid;
				ztrackFamily = quantity.ToString();
			}

			// With no feature loaded, the failure is recorded through the static
			// FailedToMakeZTrackCall, and the reels below still start.
			if (shouldSendFailureZTrack)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(ztrackCounterFlow, ztrackPhylum, ztrackKingdom, GetZTrackPhylum(),
					ztrackClass, ztrackFamily, ztrackGenus, null, null);
			}
			else
			{
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ztrackCounterFlow, ztrackPhylum, ztrackKingdom, GetZTrackPhylum(),
					ztrackClass, ztrackFamily, ztrackGenus, null, null);
			}

			bannerLabel.text = GoodLuckyBannerKey.ZLocalize();
			reelContainer.SpinMachine();
		}
		
		private void OnSpinResult(double TimeTillNextFreeSpin)
		{
			// One-shot handler; its argument is unused. The reels keep spinning
			// SlotSpinTimeInMilliSeconds (3000 by default) after the result arrives, and only then
			// does ShowSpinResult run.
			LuckyBonusFeature.luckyBonusOnSpinResult -= this.OnSpinResult;
			CasinoUtility.InvokeAfterDelay(this, this.SlotSpinTimeInMilliSeconds, delegate() {
				ShowSpinResult();
			});
		}

		public void ShowPayTablePopup()
		{
			LuckyBonusFeature luckyBonusFeature = PokerApp.instance.features.GetLoadedFeature<LuckyBonusFeature>("LuckyBonus");
			
			// The paytable opens only when none is already open and both payout datasets have
			// finished initializing.
			if (!isPayoutVisible &&
				luckyBonusFeature != null &&
			    luckyBonusFeature.payoutFinishInitialization &&
			    luckyBonusFeature.goldPayoutFinishInitialization)
			{
				fsm.Fsm.Event(PayTableEvent);
				
				Singleton<PopupFactory>.instance.CreatePopup("LuckyBonusPaytable", delegate (GameObject popup)
				{
					Popup popupScript = popup.GetComponent<Popup>();
					LuckyBonusPaytable luckyBonusPaytable = popup.GetComponent<LuckyBonusPaytable>();
					
					if (popupScript != null && luckyBonusPaytable != null)
					{
						// Mega mode also passes the gold amount so the paytable can show paid
						// payouts.
						if (fsm.ActiveStateName == "Normal")
						{
							luckyBonusPaytable.isMegaLuckyBonus = false;
						}
						else
						{
							luckyBonusPaytable.isMegaLuckyBonus = true;
							luckyBonusPaytable.goldAmountSelected = goldAmount;
						}
						
						// Reset on dismissal so the paytable can be opened again.
						isPayoutVisible = true;
						popupScript.dismissed += delegate(Popup sender, PopupDismissedEventArgs e)
						{
							isPayoutVisible = false;
						};
					}
				}, false);

				// Unhooks the retry handler once the paytable has been shown.
				luckyBonusFeature.luckyBonusOnRetryPaytable -= this.ShowPayTablePopup;
			}
			else if (luckyBonusFeature != null)
			{
				//We tried to call the paytable but it hadn't finished getting the request back yet, we'll attempt
				// to resend the request, and when we get it back. show it to them.
				Singleton<PopupFactory>.instance.CreateAndShowLoadingOverlay();
				// The overlay covers the wait while failed requests are resent. ShowPayTablePopup
				// is hooked to the retry event so it runs again when data returns.
				luckyBonusFeature.retryingFetchingPaytableData = true;

				luckyBonusFeature.luckyBonusOnRetryPaytable -= this.ShowPayTablePopup;
				luckyBonusFeature.luckyBonusOnRetryPaytable += this.ShowPayTablePopup;
				luckyBonusFeature.retryFailedPaytableAjaxRequests();
			}
			else
			{
				OnDisplayPaytableError();
			}
		}

		public void ShowBuyPage()
		{
			if (!isSpinning)
			{
				// Tells the lever FSM a purchase is starting, then routes to the gold buy page
				// marked as coming from lucky bonus.
				spinLever.Fsm.Event("IsBuying");

				Dictionary<string, object> destReqData = new Dictionary<string, object>()
				{
					{ "purchaseCategory", BuyPagePopup.PurchaseCategories.Gold},
					{ "shouldOverlay", false },
					{ "destinationRequestor", "lucky_bonus" }
				};
			
				Singleton<PokerRouter>.instance.RequestDestination("BuyPage", new CheckableDictionary(destReqData));
			}
		}

		public void SetGoldAmount(int goldAmount)
		{
			this.goldAmount = goldAmount;
		}
		
		public void OnClose()
		{
			LuckyBonusFeature cachedLuckyBonusFeature = PokerApp.instance.features.GetLoadedFeature<LuckyBonusFeature>("LuckyBonus");
			
			if (cachedLuckyBonusFeature == null)
			{
				Singleton<Log>.instance.Error("Error in LuckyBonus::OnClose: luckyBonusFeature is null!");
				Dismiss();
				return;
			}
			
			// Drops a pending spin result so nothing shows after closing.
			if (isSpinning)
			{
				LuckyBonusFeature.luckyBonusOnSpinResult -= this.OnSpinResult;
			}

			string ztrackClass = ZtrackClassLuckyBonusPaid;
			if (cachedLuckyBonusFeature.isFreeSpinEligible)
			{
				ztrackClass = ZtrackClassLuckyBonusFree;
			}

			Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZtrackCounterFlow, null, ZtrackKingdomPopupDialog, GetZTrackPhylum(),
				ztrackClass, null, ZtrackGenusClose, null, null);

			if (cachedLuckyBonusFeature != null)
			{
				// Clears the session total, so TryShowMegaLuckyBonus's zero check can pass on a
				// later open.
				cachedLuckyBonusFeature.ResetTotalChipsWon();
			}
			
			Dismiss();
		}
		
		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			LuckyBonusFeature cachedLuckyBonusFeature = PokerApp.instance.features.GetLoadedFeature<LuckyBonusFeature>("LuckyBonus");
			if (cachedLuckyBonusFeature == null)
			{
				Singleton<Log>.instance.Error("Error in LuckyBonus::OnDisplayed: luckyBonusFeature is null!");
				return PopupDisplayedEventArgs.EmptyInstance;
			}
			// Removing first keeps a single subscription; OnDestroy removes it.
			cachedLuckyBonusFeature.luckyBonusOnFailurePopup -= this.OnDisplayPaytableError;
			cachedLuckyBonusFeature.luckyBonusOnFailurePopup += this.OnDisplayPaytableError;

			string ztrackClass = ZtrackClassLuckyBonusFree;
			if (!cachedLuckyBonusFeature.isFreeSpinEligible)
			{
				ztrackClass = ZtrackClassLuckyBonusPaid;
			}
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZtrackCounterFlow, null, ZtrackKingdomPopupDialog, GetZTrackPhylum(),
				ztrackClass, null, ZtrackGenusView, null, null);

			return PopupDisplayedEventArgs.EmptyInstance;
		}
		
		protected override PopupDismissedEventArgs OnDismissed()
		{
			return PopupDismissedEventArgs.EmptyInstance;
		}

		public void SwitchedToMegaLuckyBonus()
		{
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZtrackCounterFlow, null, ZtrackKingdomPopupDialog, GetZTrackPhylum(),
				ZtrackClassLuckyBonusPaid, null, ZtrackGenusView, null, null);
		}
		
		/// <summary>
		/// Asserts, then refreshes the gold label from the user's data.
		/// </summary>
		public void UpdateGoldLabelAfterPurchase()
		{
			User user = CasinoApp.instance.user;
			Wellezo.Casino.Unity.Behavior.AssertTrue(user != null, "CasinoApp.instance.user was null",
                new object[] {"LuckyBonus", "popup"});
			PokerUserData userData = user.userData as PokerUserData;
			Wellezo.Casino.Unity.Behavior.AssertTrue(userData != null, "PokerUserData was null",
                new object[] {"LuckyBonus", "popup"});
			goldLabel.text = userData.gold.ToString();
		}

		private void OnReelContainerLoaded(SlotsReelContainer reelContainer)
		{
			// One-shot; listeners such as LuckyBonusCustomLoad take this event as the load
			// finishing.
			reelContainer.reelContainerLoaded -= OnReelContainerLoaded;
			if (luckyBonusPopupLoaded != null)
			{
				luckyBonusPopupLoaded(this);
			}
		}
		
		private void ShowSpinResult()
		{
			LuckyBonusFeature cachedFeature = PokerApp.instance.features.GetLoadedFeature<LuckyBonusFeature>("LuckyBonus");
			if (cachedFeature == null)
			{
				return;
			}
			
			// A failed request stops the reels, shows an error popup and closes the bonus.
			if (cachedFeature.requestStatus == LuckyBonusFeature.SpinSlotRequestStatus.Failure)
			{
				reelContainer.StopMachine(ReelDelayTimeFloat);
				Singleton<PopupFactory>.instance.CreateOneButtonPopup("slots.error.title".ZLocalize(), "slots.error.message2".ZLocalize());	
				Dismiss();
			}
			else
			{
				// Stops the reels on the symbols the feature returned.
				reelContainer.StopMachineAtSymbols(cachedFeature.reelSymbols, ReelDelayTimeFloat, ReelOffset);

				FsmInt totalWinnings = multiplierFsm.FsmVariables.GetFsmInt(TotalWinnings);
				totalWinnings.Value = (int)cachedFeature.chipsGranted;

				string ztrackClass = ZtrackClassLuckyBonusFree;
				// Tracking treats only the "Mega" state as paid. Spin and CanAffordToSpin instead
				// test for "Normal".
				if (fsm.ActiveStateName == "Mega")
				{
					ztrackClass = ZtrackClassLuckyBonusPaid;
				}
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZtrackCounterFlow, totalWinnings.Value.ToString(), ZtrackKingdomPopupDialog, GetZTrackPhylum(),
					ztrackClass, ZtrackFamilyWon, ZtrackGenusSpin, null, null);

				FsmInt actualMultiplier = multiplierFsm.FsmVariables.GetFsmInt(WinningsMultiplier);
				actualMultiplier.Value = cachedFeature.multiplier;

				FsmInt spinsTillISSO = multiplierFsm.FsmVariables.GetFsmInt(RemainingSpins);
				spinsTillISSO.Value = cachedFeature.totalLuckyBonusSpins;

				// With the defaults, 0.5f becomes 500 ms, times 3 gives 1500 ms. Adding 600 ms
				// delays the multiplier and win events by 2100 ms.
				int reelDelayTime = (int)(ReelDelayTimeFloat * 1000f) * 3;

				CasinoUtility.InvokeAfterDelay(this, reelDelayTime + winAnimationDelayInMilliseconds, delegate()
				{
					if (fsm.ActiveStateName == "Mega")
					{
						totalChipsLabel.text = StringFormatUtility.FormatLongForDollarCurrency(cachedFeature.totalChipsWon, true);
					}

					multiplierFsm.Fsm.Event(DisplayMultiplier);
					fsm.Fsm.Event(WinEvent);
				});
			}

			// Replaces the early gold decrement from Spin with the user's stored gold.
			if (CasinoApp.instance.user != null)
			{
				PokerUserData userData = CasinoApp.instance.user.userData as PokerUserData;
				if(userData != null)
				{
					this.goldLabel.text = userData.gold.ToString();
				}
			}
			
			// Cleared on both success and failure.
			isSpinning = false;
		}

		public void OnDisplayPaytableError()
		{
			// Only one error popup at a time; the flag is cleared when that popup invokes
			// OnDisplayPaytableErrorCallback.
			if(!isDisplayingError)
			{
				isDisplayingError = true;
				Singleton<PopupFactory>.instance.CreateOneButtonErrorPopup("slots.error.title".ZLocalize(),
				                                          "slots.error.message2".ZLocalize(), this.OnDisplayPaytableErrorCallback);
			}
		}
		
		public void OnDisplayPaytableErrorCallback(GameObject callbackObject)
		{
			isDisplayingError = false;
		}
	}
}
