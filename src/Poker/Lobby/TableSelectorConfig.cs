/*
 * Names the setting keys for the hold'em, jump and sit-n-go table selectors, grouped by prefix,
 * and classifies a table as fast or normal from its turn timeout. The speed threshold is read from
 * the levers on each call rather than stored here.
 */
using UnityEngine;

namespace Wellezo.Poker.Lobby
{
    public class TableSelectorConfig
    {
		public const string PlayerCountKey = "holdem.PlayerCount";
		public const string SmallBlindKey = "holdem.SmallBlind";
		public const string BigBlindKey = "holdem.BigBlind";
		public const string MinimumBuyInKey = "holdem.MinBuyIn";
		public const string MaximumBuyInKey = "holdem.MaxBuyIn";
		public const string LastSelectedMinimumBuyInKey = "holdem.LastSelectedMinBuyIn";
		public const string LastSelectedMaximumBuyInKey = "holdem.LastSelectedMaxBuyIn";
		public const string SliderValueKey = "holdem.StakesSliderValue";
		public const string SliderNumberOfStepsKey = "holdem.StakesSliderNumberOfSteps";
		public const string PlayerCountIndexKey = "holdem.PlayerCountIndex";
		public const string BuyInForMaxKey = "holdem.BuyInForMax";
		public const string GameSpeedKey = "holdem.GameSpeed";
		public const string AutoTopOffKey = "holdem.AutoTopOff";
		public const string AutoTopOffHelpKey = "holdem.AutoTopOffHelp";
		public const string AutoRebuyKey = "holdem.AutoRebuy";
		public const string AutoRebuyHelpKey = "holdem.AutoRebuyHelp";
		public const string JumpSmallBlindKey = "jump.SmallBlind";
		public const string JumpBigBlindKey = "jump.BigBlind";
		public const string JumpMinimumBuyInKey = "jump.MinBuyIn";
		public const string JumpSliderValueKey = "jump.StakesSliderValue";
		public const string JumpGameSpeedKey = "jump.GameSpeed";
		public const string SitNGoSliderValueKey = "sitngo.StakesSliderValue";
		public const string SitNGoGameSpeedKey = "sitngo.GameSpeed";
		public const string SitNGoMinimumBuyInKey = "sitngo.MinimumBuyInKey";
		public const string SitNGoFeeKey = "sitngo.fee";
		public const string SitNGoFirstPlaceKey = "sitngo.firstplace";
		public const string SitNGoSmallBlindKey = "sitngo.smallblind";
		public const string SitNGoBigBlindKey = "sitngo.bigblind";
		public const string SitNGoPlayerCountKey = "sitngo.playercount";

		/// <summary>
		/// Normal is the enum's 0 value, so an unset GameSpeed field reads as Normal.
		/// </summary>
		public enum GameSpeed
		{
			Normal,
			Fast
		}

		/// <summary>
		/// Tables that give less time per turn than the lever feature.UnifiedClient.tableSpeedThresholdSeconds
		/// (20 s by default) are fast.
		/// </summary>
		public static GameSpeed GetGameSpeedForTurnTimeout(long turnTimeoutSeconds)
		{
			long threshold = Wellezo.Casino.CasinoApp.instance.levers.Get<long>("feature.UnifiedClient.tableSpeedThresholdSeconds", 20L);
			// Strictly less than: with a threshold of 20, a 15-second timeout is Fast and a
			// 20-second one is Normal.
			return turnTimeoutSeconds < threshold ? GameSpeed.Fast : GameSpeed.Normal;
		}
    }
}
