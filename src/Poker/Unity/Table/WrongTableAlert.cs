/*
 * Builds the messages and popups shown when a table join lands at different stakes than requested,
 * and remembers which table the notice was last shown for. The Was, Set and Clear methods compare
 * or store the active poker session's room and server ids, so callers can show the notice once per
 * table. CreateWrongTablePopup formats the four blinds into a localized message and shows a
 * one-button popup. Once the popup is created it tracks a view, and on dismissal it tracks a click
 * that opens a buy-in popup for button 0, then always tracks a close. The four tracking methods
 * share one pattern: they gather game mode, big blind and table description, then send a counter
 * or report a failed call if any piece is missing.
 */
using Wellezo.Casino;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.Table;
using UnityEngine;

namespace Wellezo.Poker.Unity.Table
{
	public class WrongTableAlert : Wellezo.Casino.Unity.Behavior
	{
		/// <summary>
		/// Room and server ids of the session the wrong-stakes notice was last shown for.
		/// ClearIncorrectStakesShownForCurrentTable resets both to 0, their initial value.
		/// </summary>
		private int lastShownRoomId;
		private int lastShownServerId;
		public const string WrongStakesLocToken = "tablejoined.wrongStakes";
		public const string BuyInPopupTitleLocToken = "buyinmenu.title";
		public const string BuyInButtonTextLocToken = "buyinmenu.buyintogame";
		public const string BuyInPopupTitleTableFullLocToken = "buyinmenu.title.tablefull";
		public const string BuyInPopupSubTitleTableFullLocToken = "buyinmenu.subtitle.tablefull";
		/// <summary>
		/// Per-instance token strings used by the methods below, initialised with the same values
		/// as the matching constants.
		/// </summary>
		public string wrongStakesLocToken = "tablejoined.wrongStakes";
		public string buyInPopupTitleLocToken = "buyinmenu.title";
		public string buyInButtonTextLocToken = "buyinmenu.buyintogame";
		public string buyInSubTitleTableFullLocToken = "buyinmenu.subtitle.tablefull";
		
		public bool WasIncorrectStakesShownForCurrentTable()
		{
			PokerSession pokerSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
			// True only when the active session is a PokerSession matching both stored ids. A
			// different room on the same server counts as a new table.
			if (pokerSession != null && this.lastShownRoomId == pokerSession.roomId && this.lastShownServerId == pokerSession.currentServerId)
			{
				return true;
			}
			return false;
		}
		
		public void SetIncorrectStakesShownForCurrentTable()
		{
			// Does nothing without an active PokerSession, so later checks keep comparing against
			// the previously stored ids.
			PokerSession pokerSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
			if (pokerSession != null)
			{
				this.lastShownRoomId = pokerSession.roomId;
				this.lastShownServerId = pokerSession.currentServerId;
			}
		}
		
		/// <summary>
		/// After clearing, WasIncorrectStakesShownForCurrentTable returns false for any session
		/// whose room id or server id is nonzero.
		/// </summary>
		public void ClearIncorrectStakesShownForCurrentTable()
		{
			this.lastShownRoomId = 0;
			this.lastShownServerId = 0;
		}
		
		/// <summary>
		/// The arguments go to the format in this order: requested small blind, requested big
		/// blind, actual small blind, actual big blind. The localized string's placeholders {0} to
		/// {3} follow that order. A small blind below the requested one, for example 50 against
		/// 100, also records a lower-stakes tracking event, while equal or higher stakes record
		/// nothing here.
		/// </summary>
		public string GetSentToWrongTableMessage(long smallBlind, long bigBlind, long requestedSmallBlind, long requestedBigBlind)
		{
			string smallBlindText = StringFormatUtility.FormatLongForShortCurrency(smallBlind, true, 1, 0, 0);
			string bigBlindText = StringFormatUtility.FormatLongForShortCurrency(bigBlind, true, 1, 0, 0);
			string requestedSmallBlindText = StringFormatUtility.FormatLongForShortCurrency(requestedSmallBlind, true, 1, 0, 0);
			string requestedBigBlindText = StringFormatUtility.FormatLongForShortCurrency(requestedBigBlind, true, 1, 0, 0);
			if (smallBlind < requestedSmallBlind)
			{
				this.SentToLowerStakesTracking();
			}
			return string.Format(this.wrongStakesLocToken.ZLocalize(), new object[]
			{
				requestedSmallBlindText,
				requestedBigBlindText,
				smallBlindText,
				bigBlindText
			});
		}
		
		public void CreateWrongTablePopup(long smallBlind, long bigBlind, long requestedSmallBlind, long requestedBigBlind)
		{
			// The message is built, and any lower-stakes event tracked, before the popup is
			// requested. OnPopupCreated runs with the created popup object.
			Singleton<PopupFactory>.instance.CreateOneButtonPopup(this.buyInPopupTitleLocToken.ZLocalize(), this.GetSentToWrongTableMessage(smallBlind, bigBlind, requestedSmallBlind, requestedBigBlind), this.buyInButtonTextLocToken.ZLocalize(), new PopupFactory.PopupLoadedHandler(this.OnPopupCreated));
		}
		
		private void OnPopupCreated(GameObject popup)
		{
			this.TrackTableUnavailableView();
			OneButtonPopup oneButtonPopup = popup.GetComponent<OneButtonPopup>();
			// Button index 0 opens a buy-in popup and counts a click. Every dismissal, including
			// that one, then counts a close.
			oneButtonPopup.dismissed += delegate(Popup sender, PopupDismissedEventArgs e)
			{
				if (e.buttonClicked == 0)
				{
					Singleton<PopupFactory>.instance.CreateBuyInPopup(0, null);
					this.TrackTableUnavailableClick();
				}
				this.TrackTableUnavailableClose();
			};
		}
		
		/// <summary>
		/// Uses the same placeholder order as GetSentToWrongTableMessage but with the table-full
		/// subtitle token. It does no tracking and never calls SentToLowerStakesTracking.
		/// </summary>
		public void CreateWrongStakesBuyInPopup(long smallBlind, long bigBlind, long requestedSmallBlind, long requestedBigBlind)
		{
			string smallBlindText = StringFormatUtility.FormatLongForShortCurrency(smallBlind, true, 1, 0, 0);
			string bigBlindText = StringFormatUtility.FormatLongForShortCurrency(bigBlind, true, 1, 0, 0);
			string requestedSmallBlindText = StringFormatUtility.FormatLongForShortCurrency(requestedSmallBlind, true, 1, 0, 0);
			string requestedBigBlindText = StringFormatUtility.FormatLongForShortCurrency(requestedBigBlind, true, 1, 0, 0);
			string popupSubTitle = string.Format(this.buyInSubTitleTableFullLocToken.ZLocalize(), new object[]
			{
				requestedSmallBlindText,
				requestedBigBlindText,
				smallBlindText,
				bigBlindText
			});
			Singleton<PopupFactory>.instance.CreateBuyInPopupTableFull(0, popupSubTitle, null);
		}
		
		/// <summary>
		/// A missing game mode, table config or table description sends the values gathered so far
		/// through FailedToMakeZTrackCall instead of AppendCounter. The bet size is the table's big
		/// blind as text, and the variant stays null.
		/// </summary>
		private void TrackTableUnavailableView()
		{
			bool missingData = false;
			string table = "table";
			string betSize = null;
			string phylumAction = "table_unavailable_high";
			string gameMode = ZTrackUtil.CurrentGameMode();
			string tableVariant = null;
			string tableDescription = null;
			string clade = "view";
			if (gameMode == null)
			{
				missingData = true;
			}
			PokerTableFeature cached = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (cached == null || cached.table == null || cached.table.config == null)
			{
				missingData = true;
			}
			else
			{
				betSize = cached.table.config.bigBlind.ToString();
				ZTrackTableDescription zTrackTableDescription = ZTrackUtil.CurrentTableDescription();
				if (zTrackTableDescription == null)
				{
					missingData = true;
				}
				else
				{
					tableDescription = zTrackTableDescription.description;
				}
			}
			if (missingData)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(table, betSize, phylumAction, gameMode, tableDescription, tableVariant, clade, null);
			}
			else
			{
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter(table, betSize, phylumAction, gameMode, tableDescription, tableVariant, clade, null, null);
			}
		}
		
		/// <summary>
		/// Differs from TrackTableUnavailableView only in the clade "click". It runs when button 0
		/// dismisses the wrong-table popup.
		/// </summary>
		private void TrackTableUnavailableClick()
		{
			bool missingData = false;
			string table = "table";
			string betSize = null;
			string phylumAction = "table_unavailable_high";
			string gameMode = ZTrackUtil.CurrentGameMode();
			string tableVariant = null;
			string tableDescription = null;
			string clade = "click";
			if (gameMode == null)
			{
				missingData = true;
			}
			PokerTableFeature cached = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (cached == null || cached.table == null || cached.table.config == null)
			{
				missingData = true;
			}
			else
			{
				betSize = cached.table.config.bigBlind.ToString();
				ZTrackTableDescription zTrackTableDescription = ZTrackUtil.CurrentTableDescription();
				if (zTrackTableDescription == null)
				{
					missingData = true;
				}
				else
				{
					tableDescription = zTrackTableDescription.description;
				}
			}
			if (missingData)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(table, betSize, phylumAction, gameMode, tableDescription, tableVariant, clade, null);
			}
			else
			{
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter(table, betSize, phylumAction, gameMode, tableDescription, tableVariant, clade, null, null);
			}
		}
		
		/// <summary>
		/// Public, unlike the view and click trackers, and differs from them only in the clade
		/// "close". The popup's dismissal handler calls it for every dismissal.
		/// </summary>
		public void TrackTableUnavailableClose()
		{
			bool missingData = false;
			string table = "table";
			string betSize = null;
			string phylumAction = "table_unavailable_high";
			string gameMode = ZTrackUtil.CurrentGameMode();
			string tableVariant = null;
			string tableDescription = null;
			string clade = "close";
			if (gameMode == null)
			{
				missingData = true;
			}
			PokerTableFeature cached = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (cached == null || cached.table == null || cached.table.config == null)
			{
				missingData = true;
			}
			else
			{
				betSize = cached.table.config.bigBlind.ToString();
				ZTrackTableDescription zTrackTableDescription = ZTrackUtil.CurrentTableDescription();
				if (zTrackTableDescription == null)
				{
					missingData = true;
				}
				else
				{
					tableDescription = zTrackTableDescription.description;
				}
			}
			if (missingData)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(table, betSize, phylumAction, gameMode, tableDescription, tableVariant, clade, null);
			}
			else
			{
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter(table, betSize, phylumAction, gameMode, tableDescription, tableVariant, clade, null, null);
			}
		}
		
		/// <summary>
		/// Uses the same gathering and fallback as the unavailable trackers, but with the action
		/// "table_unavailable_low" and the clade "view". GetSentToWrongTableMessage calls it when
		/// the small blind is below the requested one.
		/// </summary>
		public void SentToLowerStakesTracking()
		{
			bool missingData = false;
			string table = "table";
			string betSize = null;
			string phylumAction = "table_unavailable_low";
			string gameMode = ZTrackUtil.CurrentGameMode();
			string tableVariant = null;
			string tableDescription = null;
			string clade = "view";
			if (gameMode == null)
			{
				missingData = true;
			}
			PokerTableFeature cached = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (cached == null || cached.table == null || cached.table.config == null)
			{
				missingData = true;
			}
			else
			{
				betSize = cached.table.config.bigBlind.ToString();
				ZTrackTableDescription zTrackTableDescription = ZTrackUtil.CurrentTableDescription();
				if (zTrackTableDescription == null)
				{
					missingData = true;
				}
				else
				{
					tableDescription = zTrackTableDescription.description;
				}
			}
			if (missingData)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(table, betSize, phylumAction, gameMode, tableDescription, tableVariant, clade, null);
			}
			else
			{
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter(table, betSize, phylumAction, gameMode, tableDescription, tableVariant, clade, null, null);
			}
		}
	}
}
