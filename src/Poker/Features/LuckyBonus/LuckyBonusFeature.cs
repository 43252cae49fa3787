/*
 * Holds a player's lucky bonus slot state. It covers basic eligibility data, the results of free
 * and paid spins, and two pay tables, one standard and one mega. GetRequest, ValidateResponse,
 * HandleSuccess and HandleFailure are the overrides the EPRequestFeature base uses to load the
 * basic data, and each handler ends by calling FinishInitialization. SpinFreeSlot and SpinPaidSlot
 * mark requestStatus as Sent, and their handlers write the server's chip and gold balances onto
 * the user, add to a running chip total and raise the static spin-result event. The constructor
 * requests both pay tables at once. A repeated pay-table failure raises a popup event, and
 * retryFailedPaytableAjaxRequests asks again only for tables not yet loaded.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Features.Ftue;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;

namespace Wellezo.Poker.Features.LuckyBonus
{
	[CasinoFeature("LuckyBonus")]
	public class LuckyBonusFeature : EPRequestFeature
	{
		/// <summary>
		/// Free-spin success passes the next_eligible_time value here. A failed free spin and every
		/// successful paid spin pass TimeLeftUnavailable (-1) instead.
		/// </summary>
		public delegate void LuckyBonusOnSpinResultHandler(double TimeTillNextFreeSpin);

		public delegate void LuckyBonusRetryPaytableHandler();

		public delegate void LuckyBonusFailurePopupHandler();

		/// <summary>
		/// Normal until the first spin. Sent is set by SpinFreeSlot and SpinPaidSlot, and the spin
		/// handlers replace it with Success or Failure.
		/// </summary>
		public enum SpinSlotRequestStatus
		{
			Normal,
			Sent,
			Success,
			Failure
		}

		public const string Name = "LuckyBonus";

		public const string LogChannel = "LuckyBonus";

		public const string FreeSpinEligibleKey = "eligible";

		public const string TotalLuckyBonusSpinsKey = "total_lucky_bonus_spins";

		public const string MultiplierKey = "multiplier";

		public const string ChipGrantedKey = "chip_granted";

		public const string TotalChipKey = "total_chip";

		public const string NextEligibleTimeKey = "next_eligible_time";

		public const string ActualMultiplierKey = "actual_multiplier";

		public const string ReelSymbolsKey = "combos";

		public const string PayoutAmountKey = "amount";

		public const string TotalGoldKey = "total_gold";

		public const string PayoutMultiplierKey = "goldMultiplier";

		/// <summary>
		/// The pay-table reply nests its entries as an array under PayoutResponseResultKey inside a
		/// dictionary stored at this key.
		/// </summary>
		public const string PayoutResponseKey = "LuckyBonusPaytableResponse";

		public const string PayoutResponseResultKey = "res";

		public const string IsMegaLuckyBonusKey = "isMegaLuckyBonus";

		public const string LocalNotifTitle = "slots.lucky_bonus_slots";

		public const string LocalNotifyBody = "slots.lucky_bonus_notif_body";

		/// <summary>
		/// What spin results pass when no next free-spin time applies.
		/// </summary>
		public const double TimeLeftUnavailable = -1.0;

		private const int InvalidPayoutKey = -1;

		/// <summary>
		/// The first pay-table failure sets this. Any later failure while it is set raises
		/// luckyBonusOnFailurePopup instead. It is cleared only when a retry ends with both tables
		/// loaded.
		/// </summary>
		private bool failureFetchingPaytableQueued;

		public SpinSlotRequestStatus requestStatus
		{
			get;
			private set;
		}

		public bool hasReceivedBasicData
		{
			get;
			private set;
		}

		public bool isFreeSpinEligible
		{
			get;
			set;
		}

		public bool payoutFinishInitialization
		{
			get;
			private set;
		}

		public bool goldPayoutFinishInitialization
		{
			get;
			private set;
		}

		/// <summary>
		/// Set from outside. While true, the pay-table success handler raises
		/// luckyBonusOnRetryPaytable as soon as both tables are loaded, then clears this.
		/// </summary>
		public bool retryingFetchingPaytableData
		{
			get;
			set;
		}

		public int totalLuckyBonusSpins
		{
			get;
			private set;
		}

		/// <summary>
		/// Stays at -1 until basic data arrives. After that it holds the basic-data multiplier, and
		/// each free spin overwrites it with that spin's actual_multiplier.
		/// </summary>
		public int multiplier
		{
			get;
			private set;
		}

		public long chipsGranted
		{
			get;
			private set;
		}

		/// <summary>
		/// Adds up chip_granted from every successful free and paid spin until ResetTotalChipsWon
		/// sets it back to 0.
		/// </summary>
		public long totalChipsWon
		{
			get;
			private set;
		}

		public long nextEligibleTime
		{
			get;
			private set;
		}

		public CheckableList reelSymbols
		{
			get;
			private set;
		}

		/// <summary>
		/// Standard table, filled by a successful non-mega pay-table reply. GetPayoutAmountAtIndex
		/// reads its Count, so this list must be loaded before payouts are asked for.
		/// </summary>
		public List<CheckableDictionary> payTable
		{
			get;
			private set;
		}

		/// <summary>
		/// Mega table, filled by a successful reply to the request made with isMegaLuckyBonus true.
		/// </summary>
		public List<CheckableDictionary> payTableGold
		{
			get;
			private set;
		}

		/// <summary>
		/// Static, so handlers subscribed here receive spin results from every instance, not only
		/// from one feature object.
		/// </summary>
		public static event LuckyBonusOnSpinResultHandler luckyBonusOnSpinResult;

		public event LuckyBonusRetryPaytableHandler luckyBonusOnRetryPaytable;

		public event LuckyBonusFailurePopupHandler luckyBonusOnFailurePopup;

		public LuckyBonusFeature()
		{
			hasReceivedBasicData = false;
			payoutFinishInitialization = false;
			goldPayoutFinishInitialization = false;
			requestStatus = SpinSlotRequestStatus.Normal;
			isFreeSpinEligible = false;
			totalLuckyBonusSpins = 0;
			multiplier = -1;
			totalChipsWon = 0L;
			// Standard (false) and mega (true) tables are requested separately. Each success fills
			// only its own list and completion flag, so either table can load without the other.
			RequestPayoutTable(false);
			RequestPayoutTable(true);
			failureFetchingPaytableQueued = false;
			retryingFetchingPaytableData = false;
		}

		public void ResetTotalChipsWon()
		{
			totalChipsWon = 0L;
		}

		protected override EPRequest GetRequest()
		{
			return new GetFreeSpinRequest();
		}

		/// <summary>
		/// Rejects the reply if it is unsuccessful, has no data, or lacks any of the three keys
		/// HandleSuccess reads with strict getters.
		/// </summary>
		protected override bool ValidateResponse(EPResponse response)
		{
			if (!EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
			{
				return false;
			}
			CheckableDictionary resultDictionary = response.GetResultDictionary();
			if (!resultDictionary.Contains("eligible"))
			{
				return false;
			}
			if (!resultDictionary.Contains("total_lucky_bonus_spins"))
			{
				return false;
			}
			if (!resultDictionary.Contains("multiplier"))
			{
				return false;
			}
			return true;
		}

		protected override void HandleSuccess(EPResponse response)
		{
			CheckableDictionary resultDictionary = response.GetResultDictionary();
			// All fields are stored before FinishInitialization runs, so code reacting to the
			// finished initialization sees the new values.
			isFreeSpinEligible = resultDictionary.GetBoolStrict("eligible");
			totalLuckyBonusSpins = resultDictionary.GetIntStrict("total_lucky_bonus_spins");
			multiplier = resultDictionary.GetIntStrict("multiplier");
			hasReceivedBasicData = true;
			FinishInitialization(true);
		}

		protected override void HandleFailure(EPResponse response)
		{
			Singleton<Log>.instance.Warning("Failed to get an EPResponse for Lucky Bonus basic data!  Failing to display the popup!");
			// Only the received flag is cleared. Eligibility, spin count and multiplier keep
			// whatever values they held before.
			hasReceivedBasicData = false;
			FinishInitialization(false);
		}

		public void SpinFreeSlot()
		{
			SpinFreeSlotRequest spinFreeSlotRequest = new SpinFreeSlotRequest();
			spinFreeSlotRequest.Send(ValidateFreeSpinSlotResponse, HandleFreeSpinSlotResponseSuccess, HandleFreeSpinSlotResponseFailure);
			requestStatus = SpinSlotRequestStatus.Sent;
		}

		/// <summary>
		/// Checks for the six keys that HandleFreeSpinSlotResponseSuccess reads with strict
		/// getters.
		/// </summary>
		private bool ValidateFreeSpinSlotResponse(EPResponse response)
		{
			if (!EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
			{
				return false;
			}
			CheckableDictionary resultDictionary = response.GetResultDictionary();
			if (!resultDictionary.Contains("total_chip"))
			{
				return false;
			}
			if (!resultDictionary.Contains("chip_granted"))
			{
				return false;
			}
			if (!resultDictionary.Contains("next_eligible_time"))
			{
				return false;
			}
			if (!resultDictionary.Contains("actual_multiplier"))
			{
				return false;
			}
			if (!resultDictionary.Contains("combos"))
			{
				return false;
			}
			if (!resultDictionary.Contains("total_lucky_bonus_spins"))
			{
				return false;
			}
			return true;
		}

		private void HandleFreeSpinSlotResponseFailure(EPResponse response)
		{
			// Listeners still get the spin-result event, with TimeLeftUnavailable, so they can
			// leave a waiting state.
			requestStatus = SpinSlotRequestStatus.Failure;
			Singleton<Log>.instance.Warning("LuckyBonus SpinFreeSlotRequestFailed.");
			if (luckyBonusOnSpinResult != null)
			{
				luckyBonusOnSpinResult(TimeLeftUnavailable);
			}
		}

		private void HandleFreeSpinSlotResponseSuccess(EPResponse response)
		{
			CheckableDictionary resultDictionary = response.GetResultDictionary();
			// The server's chip total replaces the user's balance rather than being added to it,
			// while chip_granted only adds to totalChipsWon.
			long longStrict = resultDictionary.GetLongStrict("total_chip");
			SetUserTotalChips(longStrict);
			chipsGranted = resultDictionary.GetLongStrict("chip_granted");
			totalChipsWon += chipsGranted;
			nextEligibleTime = resultDictionary.GetLongStrict("next_eligible_time");
			multiplier = resultDictionary.GetIntStrict("actual_multiplier");
			reelSymbols = resultDictionary.GetArrayCheckable<CheckableList>("combos");
			totalLuckyBonusSpins = resultDictionary.GetIntStrict("total_lucky_bonus_spins");
			requestStatus = SpinSlotRequestStatus.Success;
			// The free spin has now been used, so eligibility is cleared locally without another
			// basic-data fetch.
			isFreeSpinEligible = false;
			// Reads the same next_eligible_time value a second time, as an int, and widens it to
			// double for the event.
			int intStrict = resultDictionary.GetIntStrict("next_eligible_time");
			if (luckyBonusOnSpinResult != null)
			{
				luckyBonusOnSpinResult(intStrict);
			}
		}

		/// <summary>
		/// Leaves the balance untouched and logs an error when there is no user or when its
		/// userData is not PokerUserData.
		/// </summary>
		private void SetUserTotalChips(long totalChips)
		{
			User user = CasinoApp.instance.user;
			if (user == null)
			{
				Singleton<Log>.instance.Error("LuckyBonusFeature.SetUserTotalChips encountered invalid user instance, aborting");
				return;
			}
			PokerUserData pokerUserData = user.userData as PokerUserData;
			if (pokerUserData == null)
			{
				Singleton<Log>.instance.Error("LuckyBonusFeature.SetUserTotalChips encountered invalid PokerUserData, aborting");
			}
			else
			{
				pokerUserData.totalChips = totalChips;
			}
		}

		/// <summary>
		/// Same guards as SetUserTotalChips, applied to the gold balance.
		/// </summary>
		private void SetUserGold(long gold)
		{
			User user = CasinoApp.instance.user;
			if (user == null)
			{
				Singleton<Log>.instance.Error("LuckyBonusFeature.SetUserTotalGold encountered invalid user instance, aborting");
				return;
			}
			PokerUserData pokerUserData = user.userData as PokerUserData;
			if (pokerUserData == null)
			{
				Singleton<Log>.instance.Error("LuckyBonusFeature.SetUserTotalGold encountered invalid PokerUserData, aborting");
			}
			else
			{
				pokerUserData.gold = gold;
			}
		}

		public void SpinPaidSlot(int goldAmount)
		{
			// The chosen goldAmount is the only parameter sent. It is also the key
			// GetPayoutAmountAtIndex uses to look up a payout multiplier.
			SpinPaidSlotRequest spinPaidSlotRequest = new SpinPaidSlotRequest(goldAmount);
			spinPaidSlotRequest.Send(ValidateSpinPaidSlotResponse, HandleSpinPaidRequestSuccess, HandleSpinPaidRequestFailure);
			requestStatus = SpinSlotRequestStatus.Sent;
		}

		private bool ValidateSpinPaidSlotResponse(EPResponse response)
		{
			if (!EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
			{
				return false;
			}
			CheckableDictionary resultDictionary = response.GetResultDictionary();
			if (!resultDictionary.Contains("total_chip"))
			{
				return false;
			}
			if (!resultDictionary.Contains("total_gold"))
			{
				return false;
			}
			if (!resultDictionary.Contains("chip_granted"))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Unlike a failed free spin, a failed paid spin raises no spin-result event. Only
		/// requestStatus and the log show the failure.
		/// </summary>
		private void HandleSpinPaidRequestFailure(EPResponse response)
		{
			requestStatus = SpinSlotRequestStatus.Failure;
			Singleton<Log>.instance.Warning("{0}: Request to handle paid spin failed, errorCode={1}", "LuckyBonus", response.errorCode);
		}

		private void HandleSpinPaidRequestSuccess(EPResponse response)
		{
			CheckableDictionary resultDictionary = response.GetResultDictionary();
			long longStrict = resultDictionary.GetLongStrict("total_chip");
			SetUserTotalChips(longStrict);
			// Gold arrives as a string and is parsed with Convert.ToInt64, so "12500" becomes
			// 12500. Text that is not a number throws a FormatException here.
			string stringStrict = resultDictionary.GetStringStrict("total_gold");
			long gold = Convert.ToInt64(stringStrict);
			SetUserGold(gold);
			chipsGranted = resultDictionary.GetLongStrict("chip_granted");
			totalChipsWon += chipsGranted;
			reelSymbols = resultDictionary.GetArrayCheckable<CheckableList>("combos");
			requestStatus = SpinSlotRequestStatus.Success;
			if (luckyBonusOnSpinResult != null)
			{
				// Paid spins report no next free-spin time, so listeners get TimeLeftUnavailable.
				luckyBonusOnSpinResult(TimeLeftUnavailable);
			}
		}

		/// <summary>
		/// Sends requests only for tables whose completion flag is still false. For example, if the
		/// standard table loaded but the mega one failed, only RequestPayoutTable(true) is sent.
		/// </summary>
		public void retryFailedPaytableAjaxRequests()
		{
			if (!payoutFinishInitialization)
			{
				RequestPayoutTable(false);
			}
			if (!goldPayoutFinishInitialization)
			{
				RequestPayoutTable(true);
			}
		}

		private void RequestPayoutTable(bool isMegaLuckyBonus)
		{
			GetPayTableRequest getPayTableRequest = new GetPayTableRequest(isMegaLuckyBonus);
			getPayTableRequest.Send(ValidatePayTableResponse, HandleSuccessfulPayTableRequest, HandleFailedPayTableRequest);
		}

		/// <summary>
		/// requestData must carry isMegaLuckyBonus, because the success handler uses that flag to
		/// choose which table to fill. responseData must hold a non-empty
		/// LuckyBonusPaytableResponse dictionary whose res array is also non-empty.
		/// </summary>
		private bool ValidatePayTableResponse(AjaxResponse response)
		{
			if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
			{
				return false;
			}
			if (response.requestData == null || 0 >= response.requestData.Count || !response.requestData.Contains("isMegaLuckyBonus"))
			{
				Singleton<Log>.instance.Error("{0} missing key={1} in pay table request data", "LuckyBonus", "isMegaLuckyBonus");
				return false;
			}
			CheckableDictionary dictionaryCheckable = response.responseData.GetDictionaryCheckable<CheckableDictionary>("LuckyBonusPaytableResponse");
			if (dictionaryCheckable == null || 0 >= dictionaryCheckable.Count)
			{
				return false;
			}
			List<object> array = dictionaryCheckable.GetArray("res");
			if (array == null || 0 >= array.Count)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The first failure only sets the flag. Say both requests from the constructor fail: the
		/// first failure sets failureFetchingPaytableQueued, and the second raises
		/// luckyBonusOnFailurePopup.
		/// </summary>
		private void HandleFailedPayTableRequest(AjaxResponse response)
		{
			Singleton<Log>.instance.Warning("Paytable information is invalid!  Registering to retry when paytable button is clicked!");
			if (failureFetchingPaytableQueued)
			{
				if (luckyBonusOnFailurePopup != null)
				{
					luckyBonusOnFailurePopup();
				}
			}
			else
			{
				failureFetchingPaytableQueued = true;
			}
		}

		private void HandleSuccessfulPayTableRequest(AjaxResponse response)
		{
			bool boolStrict = response.requestData.GetBoolStrict("isMegaLuckyBonus");
			CheckableDictionary dictionaryCheckable = response.responseData.GetDictionaryCheckable<CheckableDictionary>("LuckyBonusPaytableResponse");
			List<object> array = dictionaryCheckable.GetArray("res");
			int count = array.Count;
			List<CheckableDictionary> list = new List<CheckableDictionary>(count);
			for (int i = 0; i < count; i++)
			{
				// Each res entry is cast to Dictionary<string, object>. An entry of any other type
				// throws InvalidCastException here.
				list.Add(new CheckableDictionary((Dictionary<string, object>)array[i]));
			}
			if (boolStrict)
			{
				payTableGold = list;
				goldPayoutFinishInitialization = true;
			}
			else
			{
				payTable = list;
				payoutFinishInitialization = true;
			}
			// A paytable asked for while a table was missing (failed or not yet answered) opens
			// once both tables are in. Both flags are cleared before the event fires, so a handler
			// can start another retry from a clean state.
			if (retryingFetchingPaytableData && payoutFinishInitialization && goldPayoutFinishInitialization)
			{
				retryingFetchingPaytableData = false;
				failureFetchingPaytableQueued = false;
				luckyBonusOnRetryPaytable();
			}
		}

		/// <summary>
		/// A payout of 0 gives an empty string, and an index out of range also comes back as 0. Any
		/// other result, including a negative one, is formatted as dollar currency.
		/// </summary>
		public string GetPayoutAmountStringAtIndex(int index, int goldAmount, bool isMegaLuckyBonus)
		{
			long payoutAmountAtIndex = GetPayoutAmountAtIndex(index, goldAmount, isMegaLuckyBonus);
			if (payoutAmountAtIndex != 0)
			{
				return StringFormatUtility.FormatLongForDollarCurrency(payoutAmountAtIndex, true);
			}
			return string.Empty;
		}

		/// <summary>
		/// An index out of range logs an error and returns 0. Otherwise the base is the entry's
		/// amount, which is -1 when missing and is logged but still used. With goldAmount 0 or less
		/// the base is returned as is. Otherwise it is multiplied by the goldMultiplier entry keyed
		/// by goldAmount as a decimal string, defaulting to 1. With amount 5000, goldAmount 10 and
		/// goldMultiplier {"10": 3}, the result is 15000. With goldAmount 7 and no "7" key, the
		/// result stays 5000.
		/// </summary>
		public long GetPayoutAmountAtIndex(int index, int goldAmount, bool isMegaLuckyBonus)
		{
			if (index < 0 || (!isMegaLuckyBonus && index >= payTable.Count) || (isMegaLuckyBonus && index >= payTableGold.Count))
			{
				Singleton<Log>.instance.Error("Index out of range for payout amount. At index={0}, gold amount={1}, isMegaLuckyBonus={2}", index, goldAmount, isMegaLuckyBonus);
				return 0L;
			}
			CheckableDictionary checkableDictionary;
			if (isMegaLuckyBonus)
			{
				checkableDictionary = payTableGold[index];
			}
			else
			{
				checkableDictionary = payTable[index];
			}
			long @long = checkableDictionary.GetLong("amount", -1L);
			if (@long == -1)
			{
				Singleton<Log>.instance.Error("Lucky Bonus Pay Table payout amount is invalid");
			}
			if (0 >= goldAmount)
			{
				return @long;
			}
			CheckableDictionary dictionaryCheckable = checkableDictionary.GetDictionaryCheckable<CheckableDictionary>("goldMultiplier");
			int @int = dictionaryCheckable.GetInt(goldAmount.ToString(), 1);
			return @long * @int;
		}
	}
}
