/*
 * Lobby card for Sit N Go tournaments. Once the SitNGo feature loads, the card shows the buy-in
 * and fee, then loads the table list to replace default stakes with the most expensive table the
 * player can afford. A play press routes to FindSitNGoTournament when the chips cover buy-in plus
 * fee, and opens the SitNGoTableSelectorPopup otherwise. Both play and edit presses send a
 * tracking counter first, and both feature requests are canceled in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.SitNGo;
using Wellezo.Poker.Features.TableList;
using Wellezo.Poker.Lobby;
using Wellezo.Poker.SmartLobby.UI;

namespace Wellezo.Poker.UI.Screens
{
	public class SitngoCard : SmartLobbyCard
	{
		[Tooltip("Label that has the text for Buy in and fee. Will be dynamically updated")]
		public UILabel buyInAndFeeLabel;

		private SitNGoFeature sitNGoFeature;

		/// <summary>
		/// Both requests start as empty cancelables, so OnDestroy can cancel them before either
		/// request was made.
		/// </summary>
		private ICancelable sitNGoFeatureRequest = EmptyCancelable.Instance;
		private ICancelable tableListFeatureRequest = EmptyCancelable.Instance;

		// Use this for initialization
		private void Start()
		{
			cardName = "Sitngo";
			sitNGoFeatureRequest = CasinoApp.instance.features.Request<SitNGoFeature>(
				OnSitNGoFeatureInitialized );
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			sitNGoFeatureRequest.Cancel();
			tableListFeatureRequest.Cancel();
		}

		public void OnSitNGoFeatureInitialized( SitNGoFeature sitNGoFeature )
		{
			this.sitNGoFeature = sitNGoFeature;

			UpdateUI();

			// ask for the table list settings - once we know what the user wants to play, we will change
			// to that perfered table stakes
			tableListFeatureRequest = CasinoApp.instance.features.Request<TableListFeature>( this.SetTableStakes );

		}

		// fetch config from our deafult mode, and then select the highest stake
		// that the player can afford to buy in to.
		private void SetTableStakes(TableListFeature tableListFeature)
		{
			// Stakes are recomputed only while the feature still holds default values. A null
			// table list is logged and the current values remain.
			LobbyConfig lobbyConfig = ScriptableObjectSingleton<LobbyConfig>.instance;
			if( tableListFeature.TableList == null )
			{
				// just leave the defaults then
				Log.instance.Error("Cannot find table list feature");
			}
			else if( this.sitNGoFeature.usingDefaultValues )
			{
				List<object> sitNGoTables = tableListFeature.TableList.GetArray(lobbyConfig.defaultSitNGoTableType);
				CheckableDictionary sitNGoTableToPlay = null;

				PokerUserData userData = CasinoApp.instance.user.userData as PokerUserData;
				// Example: 10000 chips with a ratio of 0.5 give a cap of 5000. Among tables
				// costing 1100, 2200 and 5500 in buy-in plus fee, the 2200 table is chosen, being
				// the highest cost within the cap.
				float maxBuyIn = userData.totalChips * lobbyConfig.defaultSitNGoPlayerChipsBuyInRatio;
				long highestBuyInFound = 0;

				foreach( object tableObj in sitNGoTables )
				{
					CheckableDictionary checkableTableDict = new CheckableDictionary(tableObj as Dictionary<string, object>);
					long buyIn = checkableTableDict.GetLong("buyIn", 0);
					long tournamentFee = checkableTableDict.GetLong("fee", 0);
					// Because the comparison is strictly greater, the first table found wins a tie
					// on total cost, and a table costing 0 is never picked.
					if(buyIn + tournamentFee <= maxBuyIn && buyIn + tournamentFee > highestBuyInFound)
					{
						sitNGoTableToPlay = checkableTableDict;
						highestBuyInFound = buyIn + tournamentFee;
					}
				}

				if(sitNGoTableToPlay != null)
				{
					// Missing keys read as 0, so a table without smBlind or size sets that value
					// to 0.
					this.sitNGoFeature.minimumBuyIn = sitNGoTableToPlay.GetLong("buyIn", 0);
					this.sitNGoFeature.tournamentFee = sitNGoTableToPlay.GetLong("fee", 0);
					this.sitNGoFeature.smallBlind = sitNGoTableToPlay.GetLong("smBlind", 0);
					this.sitNGoFeature.bigBlind = sitNGoTableToPlay.GetLong("bgBlind", 0);
					this.sitNGoFeature.playerCount = sitNGoTableToPlay.GetInt("size", 0);

					List<object> prizeDistributionInfo = CasinoApp.instance.levers.Get("feature.UnifiedClient.SitNGoPrizeDistribution", (List<object>)null);
					//if something's wrong with the server, we can't count on levers to be live, we
					//wouldn't want this to cause an exception then.
					if(prizeDistributionInfo == null)
					{
						Log.instance.Error("Unable to retrieve prize distribution levers from server!");
						return;
					}
					CheckableList prizeDistributionInfoCheckable =  new CheckableList(prizeDistributionInfo);
					double firstPlacePrizeFractionOfPot = prizeDistributionInfoCheckable.GetDouble(0, 0.0);
					// The prize is the first list entry taken as a fraction of a pot of players
					// times buy-in, fee excluded: 9 players, a 2000 buy-in and 0.5 give 9000.
					this.sitNGoFeature.firstPlacePrize = (long)(this.sitNGoFeature.playerCount * this.sitNGoFeature.minimumBuyIn * firstPlacePrizeFractionOfPot);
				}
			}
			UpdateUI();
		}
		
		protected override void ExecutePlayAction()
		{
			PokerUserData userData = CasinoApp.instance.user.userData as PokerUserData;
			AssertTrue (userData != null, "PokerUserData was null", "LobbyCard", "lobby", "SitNGo");
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter(
				"table",
				this.sitNGoFeature.minimumBuyIn.ToString(),
				"play_now",
				"sit_n_go",
				this.sitNGoFeature.gameSpeed.ToString(),
				null,
				"click",
				userData.totalChips.ToString());
			// The check runs after the tracking counter, so a press the user cannot afford is
			// still counted before the edit popup opens.
			if(this.sitNGoFeature.minimumBuyIn + this.sitNGoFeature.tournamentFee > userData.totalChips)
			{
				SmartLobbyCard.isStartingPlay = false;
				OnEditPressed();
				return;
			}

			// Resets the sub-game mode to None before requesting the tournament lookup.
			this.sitNGoFeature.subGameConfig = new SubGameConfig(SubGameMode.None, null);
			Singleton<PokerRouter>.instance.RequestDestination("FindSitNGoTournament");
		}

		protected override string GetEditPopupName()
		{
			return "SitNGoTableSelectorPopup";
		}

		protected override void HandleEditPopupClosed ()
		{
			base.HandleEditPopupClosed ();
		}

		/// <summary>
		/// Sends the edit counter and returns true, reporting the tracking as made.
		/// </summary>
		protected override bool HandleEditPressed ()
		{
			PokerUserData userData = CasinoApp.instance.user.userData as PokerUserData;
			AssertTrue (userData != null, "userData was null", "SitNGo", "LobbyCard", "lobby");
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter(
				"table",
				this.sitNGoFeature.minimumBuyIn.ToString(),
				"play_now_edit",
				"sit_n_go",
				this.sitNGoFeature.gameSpeed.ToString(),
				null,
				"click",
				userData.totalChips.ToString());
			return true;
		}
		
		/// <summary>
		/// Uses the no-fee text key when the fee is 0. Otherwise both the short-formatted buy-in
		/// and the fee are passed to the localized string.
		/// </summary>
		private void UpdateUI()
		{
			AssertTrue(this.sitNGoFeature != null, "this.sitNGoFeature was null", "SitNGo", "LobbyCard", "lobby");
			string buyInText = StringFormatUtility.FormatLongForShortCurrency(this.sitNGoFeature.minimumBuyIn);
			if(this.buyInAndFeeLabel != null)
			{
				if(this.sitNGoFeature.tournamentFee == 0)
				{
					buyInAndFeeLabel.text = "tablestakes.sitngobuyinnofee".ZLocalize(buyInText);
				}
				else
				{
					string feeText = StringFormatUtility.FormatLongForShortCurrency(this.sitNGoFeature.tournamentFee);    	
					buyInAndFeeLabel.text = "tablestakes.sitngobuyin".ZLocalize(buyInText, feeText);
				}
			}
		}

	}
}
