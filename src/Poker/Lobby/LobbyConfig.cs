/*
 * Holds default lobby settings in public fields for three table kinds, hold'em, sit-n-go and jump,
 * each with blinds, buy-in amounts, player count and a table type string, plus game speed for
 * hold'em and sit-n-go. Every set keeps the big blind at twice the small blind.
 */
using UnityEngine;
using Wellezo.Casino.Unity;
namespace Wellezo.Poker.Lobby
{
	public class LobbyConfig : ScriptableObjectSingleton<LobbyConfig>
	{
		/// <summary>
		/// No initializer, so it is 0 unless assigned elsewhere.
		/// </summary>
		public int defaultHoldemPlayerCount;
		public long defaultHoldemMinBuyIn = 20L;
		public long defaultHoldemMaxBuyIn = 40L;
		public long defaultHoldemSmallBlind = 1L;
		public long defaultHoldemBigBlind = 2L;
		public bool defaultHoldEmAutoRebuy;
		public bool defaultHoldEmAutoTopOff;
		public TableSelectorConfig.GameSpeed defaultHoldemGameSpeed = TableSelectorConfig.GameSpeed.Fast;
		public string defaultHoldEmTableType = "normal";
		public float defaultHoldEmPlayerChipsMaxBuyInRatio = 1f;

		/// <summary>
		/// Also starts at 0 with no initializer.
		/// </summary>
		public long defaultSitNGoFeeZeroAmount;
		public long defaultSitNGoZeroAmountBuyIn = 1000L;
		public long defaultSitNGoMinimumBuyIn = 20L;
		public long defaultSitNGoFee = 5L;
		public long defaultSitNGoFirstPlacePrize = 90L;
		public long defaultSitNGoSmallBlind = 1L;
		public long defaultSitNGoBigBlind = 2L;
		public int defaultSitNGoPlayerCount = 9;
		public TableSelectorConfig.GameSpeed defaultSitNGoGameSpeed = TableSelectorConfig.GameSpeed.Fast;
		public string defaultSitNGoTableType = "sitngo";
		public float defaultSitNGoPlayerChipsBuyInRatio = 0.25f;

		public long defaultJumpMinimumBuyIn = 2500L;
		public long defaultJumpSmallBlind = 25L;
		public long defaultJumpBigBlind = 50L;
		public float defaultJumpPlayerChipsMaxBuyInRatio = 0.3f;
		public int defaultJumpPlayerCount = 5;
		public string defaultJumpTableType = "unifiedJump";

		public long defaultMaxBuyInMultiplier = 20L;
	}
}
