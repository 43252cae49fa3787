/*
 * Each time the object is enabled, writes the local user's table stack, formatted as short
 * currency, into the assigned label. The label is left unchanged when the user has no player data
 * at this table.
 */
namespace Wellezo.Poker.UI.Screens
{
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Unity;
	using Wellezo.Casino.Utility;
	using Wellezo.Poker.Table;

	public class UpdateAllInLabelAmount : Behavior
	{
		public UILabel label;
		
		private void OnEnable()
		{
			AssertTrue(label != null, "No label was assigned to the update all in UpdateAllInLabelAmount", "table");
			CasinoApp casinoApp = CasinoApp.instance;
			
			PokerTableFeature feature = casinoApp.features.GetCached<PokerTableFeature>("PokerTableFeature");
			AssertTrue(feature != null, "Failed to get loaded feature PokerTableFeature", "PokerTable", "feature", "table");
			
			Player.PlayerData playerData = feature.GetUserPlayerData();
			if (playerData != null)
			{
				label.text = StringFormatUtility.FormatLongForShortCurrency(playerData.tableStack);
			}
		}
	}
}
