/*
 * Works out which table settings a quick-join poker entry should use: buy-ins, blinds, seat count
 * and game speed. It draws on the table list, per-user local storage and the lobby config. Each
 * public getter goes through GetTableValue, which takes an initial path while the stored variant
 * number differs from this class's and a subsequent path otherwise. The subsequent path splits
 * again on a lever. DataRetrieved computes and stores all six values and then records the variant,
 * so later lookups take the subsequent path. Subclasses change only the wallet multiple, the
 * variant number and the chip check.
 */
#define CASINO_LOG

using System;
using System.Collections.Generic;
using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.TableList;
using Wellezo.Poker.Lobby;

namespace Wellezo.Poker.Features.PlayNow.Unity
{
	/// <summary>
	///   PlayNow feature
	/// </summary>
	[CasinoFeature(Name)]
	public class PlayNow : InstantFeature
	{
		public PlayNow()
		{

		}

		/// <summary>
		/// Also serves as the local-storage key under which SaveVariant records the variant number.
		/// </summary>
		public new const string Name = "PlayNow";
		/// <summary>
		/// Lever key read in the subsequent lookup; when it is true, the whole classic logic is
		/// bypassed in favour of GetTableListValueSubsequentUsingPlayNowUpdate.
		/// </summary>
		public static string playNowUpdateLever = "feature.UnifiedClient.UsePlayNowUpdate";
		private const int SmallestMinBuyin = 20;

		/// <summary>
		/// Every variant is defined by the multiple that we use on the users wallet
		/// to do an initial buyin.
		/// </summary>
		/// <value>The initial buyin wallet limit.</value>
		protected virtual float initialBuyinWalletLimit{ get{ return 1f; } }

		/// <summary>
		/// Every variant defines their number.
		/// </summary>
		/// <value>The variant.</value>
		protected virtual uint variant{ get{ return 1; } }

		/// <summary>
		/// Derived rather than looked up, for example a min buy-in of 100 with
		/// defaultMaxBuyInMultiplier 20 gives 2000.
		/// </summary>
		public long MaxBuyin( TableListFeature tableListFeature )
		{
			LobbyConfig cfg = ScriptableObjectSingleton<LobbyConfig>.instance;
			long minBuyIn = MinBuyin( tableListFeature );
			long maxBuyIn = minBuyIn * (long) cfg.defaultMaxBuyInMultiplier;
			return maxBuyIn;
		}

		public long MinBuyin( TableListFeature tableListFeature )
		{
			LobbyConfig cfg = ScriptableObjectSingleton<LobbyConfig>.instance;

			return GetTableValue( tableListFeature, cfg.defaultHoldemMinBuyIn, "buyIn" );
		}

		public int PlayerCount( TableListFeature tableListFeature )
		{
			ILocalStorage localstorage = LocalStorage.instance;
			LobbyConfig cfg = ScriptableObjectSingleton<LobbyConfig>.instance;
			int playerCount;

			// A stored value wins over the table list, and DataRetrieved writes this key from this
			// same method, so once saved the table list is no longer consulted for seat count.
			if( LocalStorage.IsInstanceValid() && localstorage.HasKeyForUser( "holdem.PlayerCount" ) )
			{
				playerCount = localstorage.GetIntForUser( "holdem.PlayerCount", cfg.defaultHoldemPlayerCount );
			}
			else
			{
				playerCount = GetTableValue( tableListFeature, cfg.defaultHoldemPlayerCount, "size" );
			}

			return playerCount;
		}	

		public string GameSpeed( TableListFeature tableListFeature )
		{
			ILocalStorage localstorage = LocalStorage.instance;
			LobbyConfig cfg = ScriptableObjectSingleton<LobbyConfig>.instance;
			string gameSpeed;

			if( LocalStorage.IsInstanceValid() && localstorage.HasKeyForUser( "holdem.GameSpeed" ) )
			{
				gameSpeed = localstorage.GetStringForUser( "holdem.GameSpeed", cfg.defaultHoldemGameSpeed.ToString() );
			}
			else
			{
				// The null key makes both lookup paths return the default unchanged, so without a
				// stored value this is always the config default speed as a string.
				gameSpeed = GetTableValue( tableListFeature, cfg.defaultHoldemGameSpeed.ToString(), null );
			}

			return gameSpeed;
		}

		public long SmallBlind( TableListFeature tableListFeature )
		{
			LobbyConfig cfg = ScriptableObjectSingleton<LobbyConfig>.instance;
			return GetTableValue( tableListFeature, cfg.defaultHoldemSmallBlind, "smBlind" );
		}

		public long BigBlind( TableListFeature tableListFeature )
		{
			LobbyConfig cfg = ScriptableObjectSingleton<LobbyConfig>.instance;
			return GetTableValue( tableListFeature, cfg.defaultHoldemBigBlind, "bgBlind" );
		}

		/// <summary>
		/// The typed wrappers box the default, run the object overload and convert the result with
		/// Convert.ChangeType, so a table entry held as a long 4 comes back as int 4.
		/// </summary>
		protected int GetTableListValueSubsequent( TableListFeature tableListFeature, int defaultValue, string tableListKey )
		{
			object result = GetTableListValueSubsequent( tableListFeature, (object) defaultValue, tableListKey );
			return (int) Convert.ChangeType( result, typeof( int ) );
		}

		protected long GetTableListValueSubsequent( TableListFeature tableListFeature, long defaultValue, string tableListKey )
		{
			object result = GetTableListValueSubsequent( tableListFeature, (object) defaultValue, tableListKey );
			return (long) Convert.ChangeType( result, typeof( long ) );
		}

		protected string GetTableListValueSubsequent( TableListFeature tableListFeature, string defaultValue, string tableListKey )
		{
			object result = GetTableListValueSubsequent( tableListFeature, (object) defaultValue, tableListKey );
			return (string) Convert.ChangeType( result, typeof( string ) );
		}

		/// <summary>
		/// Picks the row with the configured seat count whose buy-in the user should join at, and
		/// returns that row's entry for tableListKey. It returns defaultValue when the key or table
		/// list is missing, or when no chosen row carries the key.
		/// </summary>
		protected object GetTableListValueSubsequent( TableListFeature tableListFeature, object defaultValue, string tableListKey )
		{
			if( tableListKey == null || tableListFeature == null || tableListFeature.TableList == null )
			{
				return defaultValue;
			}

			// This is a temporary lever that we added along with some changes.
			// There is no clean way to change this behavior using the existing code,
			// so we have to use duplicate code from here to GetTableListValueSubsequentUsingPlayNowUpdate().
			bool usePlayNowUpdate = CasinoApp.instance.levers.Get<bool>( playNowUpdateLever, false );

			// When the lever is on, none of the logic below runs.
			if( usePlayNowUpdate )
			{
				return GetTableListValueSubsequentUsingPlayNowUpdate(tableListFeature, defaultValue, tableListKey );
			}			

			ILocalStorage localstorage = LocalStorage.instance;
			LobbyConfig cfg = ScriptableObjectSingleton<LobbyConfig>.instance;
			PokerUserData userData = CasinoApp.instance.user.userData as PokerUserData;

			// The smallest valid buyin.
			long buyIn = tableListFeature.GetNearestValidBuyIn(cfg.defaultHoldEmTableType, cfg.defaultHoldemMinBuyIn, cfg.defaultHoldemMinBuyIn );

			// Set only when a stored lobby buy-in is valid and affordable; it switches the loop
			// from climbing to the richest affordable row to matching that buy-in exactly.
			bool storeBuyinInLobby = false;

			if( LocalStorage.IsInstanceValid() && localstorage.HasKeyForUser( "holdem.MinBuyIn" ) )
			{
				// It is possible that the lobby is using a buyin value that is in invalid state...
				long buyInLobby = localstorage.GetLongForUser( "holdem.MinBuyIn", buyIn );
				buyInLobby = tableListFeature.GetNearestValidBuyIn( cfg.defaultHoldEmTableType, buyInLobby, buyIn );
				// The affordability test is virtual, so a variant can demand more than the minimum
				// here.
				if( DoesUserHaveEnoughChips( buyInLobby, userData.totalChips ) )
				{
					buyIn = buyInLobby;
					storeBuyinInLobby = true;
				}
			}

			object value = defaultValue;

			// These valid buyin tables will be sorted in ascending order.
			List<object> validBuyinMapsList = tableListFeature.TableList.GetArray(cfg.defaultHoldEmTableType);

			foreach( object map in validBuyinMapsList )
			{
				CheckableDictionary pair = new CheckableDictionary( map as Dictionary<string,object> );
				if( pair.GetInt( "size", 0 ) == cfg.defaultHoldemPlayerCount )
				{
					long bI = pair.GetLong( "buyIn", 0 );

					if( DoesUserHaveEnoughChips( bI, userData.totalChips ) )
					{
						// This parses as (!storeBuyinInLobby && bI > buyIn) || bI == buyIn.
						// Example with no stored value, a 600-chip wallet, a start of 20 and rows
						// at 20, 100, 500 and 1000: buyIn climbs 20, 100, 500, and 1000 fails the
						// chip check, so the 500 row supplies the value. With a stored 100, only
						// the 100 row can.
						if( !storeBuyinInLobby && bI > buyIn || bI == buyIn )
						{
							buyIn = bI;
							// If the chosen row lacks the key, value keeps what an earlier row
							// supplied, or the default.
							if( pair.Contains( tableListKey ) )
							{
								value = pair.GetObject( tableListKey );
							}
						}
					}
				}
			}

			return value;
		}

		/// <summary>
		/// Gets the table list value subsequent using play now update.
		/// </summary>
		/// <returns>The table list value subsequent using play now update.</returns>
		/// <param name="tableListFeature">Table list feature.</param>
		/// <param name="defaultValue">Default value.</param>
		/// <param name="tableListKey">Table list key.</param>
		protected object GetTableListValueSubsequentUsingPlayNowUpdate( TableListFeature tableListFeature, object defaultValue, string tableListKey )
		{
			// This is a duplicate of the method GetTableListValueSubsequent().
			// Why is it duplicated?
			// Very limited modification ability to GetTableListValueSubsequent().
			if( tableListKey == null || tableListFeature == null || tableListFeature.TableList == null )
			{
				return defaultValue;
			}

			object value = defaultValue;
			ILocalStorage localstorage = LocalStorage.instance;
			LobbyConfig cfg = ScriptableObjectSingleton<LobbyConfig>.instance;
			PokerUserData userData = CasinoApp.instance.user.userData as PokerUserData;

			// The smallest valid buyin.
			long buyIn = tableListFeature.GetNearestValidBuyIn(cfg.defaultHoldEmTableType, cfg.defaultHoldemMinBuyIn, cfg.defaultHoldemMinBuyIn );
			List<object> validBuyinMapsList = tableListFeature.TableList.GetArray(cfg.defaultHoldEmTableType);

			if( LocalStorage.IsInstanceValid() )
			{									
				// The last selected buy-in replaces the config starting point; when that key is
				// absent, the starting point itself is the fallback.
				buyIn = localstorage.GetLongForUser( "holdem.LastSelectedMinBuyIn", buyIn );

				// In the event we end up with this being an incompatible value for the variant
				// coerce automatically to the lowest value that would be valid for that variant.
				buyIn = tableListFeature.GetNearestValidBuyIn(cfg.defaultHoldEmTableType, buyIn, buyIn );
			}			
	
			foreach( object map in validBuyinMapsList )
			{
				CheckableDictionary pair = new CheckableDictionary( map as Dictionary<string,object> );

				// Unlike the classic path, rows without the key are excluded before the buy-in
				// test.
				if( pair.GetInt( "size", 0 ) == cfg.defaultHoldemPlayerCount && pair.Contains( tableListKey ) )
				{
					long bI = pair.GetLong( "buyIn", 0 );

					// A row qualifies if it is the chosen buy-in and the wallet covers it, or if
					// it is cheaper and the wallet covers its full max buy-in; the last qualifying
					// row in list order wins. With multiplier 20 and a chosen 500: a 600-chip
					// wallet takes the 500 row, while a 400-chip wallet takes a 20 row (20 × 20 =
					// 400) but not a 100 row (2000). DoesUserHaveEnoughChips is not used, so
					// variant overrides have no effect here.
					if( ( bI == buyIn && bI <= userData.totalChips ) || ( bI < buyIn && bI * cfg.defaultMaxBuyInMultiplier <= userData.totalChips ) )
					{
						value = pair.GetObject( tableListKey );
					}
				}
			}

			return value;
		}

		/// <summary>
		/// Base rule: the wallet must cover the minimum buy-in, and equal counts as enough. Only
		/// the classic subsequent path calls this.
		/// </summary>
		protected virtual bool DoesUserHaveEnoughChips( long minBuyIn, long walletSize )
		{
			return minBuyIn <= walletSize;
		}

		protected int GetTableListValueInitial( TableListFeature tableListFeature, int defaultValue, string tableListKey )
		{
			object result = GetTableListValueInitial( tableListFeature, (object) defaultValue, tableListKey );
			return (int) Convert.ChangeType( result, typeof( int ) );
		}

		protected long GetTableListValueInitial( TableListFeature tableListFeature, long defaultValue, string tableListKey )
		{
			object result = GetTableListValueInitial( tableListFeature, (object) defaultValue, tableListKey );
			return (long) Convert.ChangeType( result, typeof( long ) );
		}

		protected string GetTableListValueInitial( TableListFeature tableListFeature, string defaultValue, string tableListKey )
		{
			object result = GetTableListValueInitial( tableListFeature, (object) defaultValue, tableListKey );
			return (string) Convert.ChangeType( result, typeof( string ) );
		}

		/// <summary>
		/// Among rows with the configured seat count, chooses the largest max buy-in (buy-in ×
		/// defaultMaxBuyInMultiplier) that fits within the wallet times initialBuyinWalletLimit and
		/// exceeds defaultHoldemMaxBuyIn. Returns that row's entry, or defaultValue if none
		/// qualifies.
		/// </summary>
		protected object GetTableListValueInitial( TableListFeature tableListFeature, object defaultValue, string tableListKey)
		{
			object value = defaultValue;
			
			if( tableListFeature != null && tableListFeature.TableList != null )
			{
				LobbyConfig cfg = ScriptableObjectSingleton<LobbyConfig>.instance;
				List<object> validBuyinMapsList = tableListFeature.TableList.GetArray( cfg.defaultHoldEmTableType );
				PokerUserData userData = CasinoApp.instance.user.userData as PokerUserData;
				long maxBuyIn = cfg.defaultHoldemMaxBuyIn;

				foreach( object map in validBuyinMapsList )
				{
					CheckableDictionary pair = new CheckableDictionary( map as Dictionary<string,object> );
					if( pair.GetInt( "size", 0 ) == cfg.defaultHoldemPlayerCount )
					{
						long mBI = pair.GetLong( "buyIn", 0 ) * cfg.defaultMaxBuyInMultiplier;
						// Here we compare the max buyInForThisTable with the multiple of the users wallet.
						// Or a multiple of their wallet using the initial multiplier multiple.
						// What this ends up mean is that on draconian variants you cannot
						// buy into the table. And don't get dealt cards....
						if( mBI <= userData.totalChips * initialBuyinWalletLimit && mBI > maxBuyIn )
						{
							maxBuyIn = mBI;
							if( tableListKey != null && pair.Contains( tableListKey ) )
							{
								value = pair.GetObject( tableListKey );
							}
						}
					}
				}
			}

			return value;
		}

		protected int GetTableValue( TableListFeature tableListFeature, int defaultValue, string tableListKey )
		{
			object result = GetTableValue( tableListFeature, (object) defaultValue, tableListKey );
			return (int) Convert.ChangeType( result, typeof( int ) );
		}

		protected long GetTableValue( TableListFeature tableListFeature, long defaultValue, string tableListKey )
		{
			object result = GetTableValue( tableListFeature, (object) defaultValue, tableListKey );
			return (long) Convert.ChangeType( result, typeof( long ) );
		}

		protected string GetTableValue( TableListFeature tableListFeature, string defaultValue, string tableListKey )
		{
			object result = GetTableValue( tableListFeature, (object) defaultValue, tableListKey );
			return (string) Convert.ChangeType( result, typeof( string ) );
		}

		protected object GetTableValue( TableListFeature tableListFeature, object defaultValue, string tableListKey)
		{
			// Reads the variant written by SaveVariant, so the initial path stays in use until
			// DataRetrieved or Dispose records the current variant.
			if( FirstTimeInVariant() )
			{
				// Here we modify the behavior if it is the initial buyin scenario.
				return GetTableListValueInitial( tableListFeature, defaultValue, tableListKey );
			}
			
			return GetTableListValueSubsequent( tableListFeature, defaultValue, tableListKey);
		}

		/// <summary>
		/// Every value is computed before SaveVariant, so the whole batch uses the same path.
		/// Because holdem.MinBuyIn is stored before the blinds, the classic subsequent path picks
		/// blind rows using the new minimum.
		/// </summary>
		public void DataRetrieved( TableListFeature tableListFeature )
		{
			ILocalStorage localstorage = LocalStorage.instance;
			if( LocalStorage.IsInstanceValid() )
			{
				localstorage.SetLongForUser( "holdem.MaxBuyIn", this.MaxBuyin( tableListFeature ) );
				localstorage.SetLongForUser( "holdem.MinBuyIn", this.MinBuyin( tableListFeature ) );
				localstorage.SetLongForUser( "holdem.SmallBlind", this.SmallBlind( tableListFeature ) );
				localstorage.SetLongForUser( "holdem.BigBlind", this.BigBlind( tableListFeature ) );
				localstorage.SetIntForUser( "holdem.PlayerCount", this.PlayerCount( tableListFeature ) );
				localstorage.SetStringForUser( "holdem.GameSpeed", this.GameSpeed( tableListFeature ) );
			}
			SaveVariant();
		}

		protected bool FirstTimeInVariant()
		{
			ILocalStorage localstorage = LocalStorage.instance;
			if( LocalStorage.IsInstanceValid() && localstorage.HasKeyForUser( PlayNow.Name ) )
			{
				// A stored number from another variant counts as a first time, so switching
				// variants reruns the initial choice once; invalid storage or a missing key also
				// counts as a first time.
				return localstorage.GetUintForUser( PlayNow.Name, 0 ) != variant ;
			}
			// New user
			return true;
		}

		private void SaveVariant()
		{
			ILocalStorage localstorage = LocalStorage.instance;
			if( LocalStorage.IsInstanceValid() )
			{
				localstorage.SetUintForUser( PlayNow.Name, variant );
			}
		}

		protected override void Dispose( bool disposing )
		{

			// Records the variant on teardown as well, so a feature disposed before DataRetrieved
			// still marks this variant as seen.
			SaveVariant();

			if( BehaviorSingleton<AssetManager>.IsInstanceValid() )
			{
				BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject( this );
			}

			base.Dispose( disposing );
		}
	}
}
