/*
 * Seat-bound button that opens the table gift popup and points it at the player in its seat.
 * OnPress does nothing when a non-user player at the seat holds a gift that cannot be replaced.
 * Otherwise a click counter is sent, the gift feature is loaded if it is not cached, and the popup
 * is created. When the popup arrives, it is asked to run its own view tracking and is given the
 * seated player's zid and whether that player is the user.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.TableGifts;
using Wellezo.Poker.Player;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.Table;
using Wellezo.Poker.Unity.Table.TableGift;

namespace Wellezo.Poker.UI.Screens
{
	public class TableGiftsButton : SeatNumberListener
	{
		private const string ZidDataKey = "zid";
		private const string tableGiftsPopupName = "Table_Gifting_Prefab";
		private string receiverZid;

		public string ztrackFamily = string.Empty;

		/// <summary>
		/// -1 means no seat is assigned, in which case SetupTableGiftPreSelection leaves the popup
		/// without a preset receiver.
		/// </summary>
		private int seatNumber = -1;

		public override void SetSeatNumber(int seatNumber)
		{
			this.seatNumber = seatNumber;
		}
		
		public void SetReceiverZid(string zid)
		{
			receiverZid = zid;
		}
		
		public void UpdateFromDictionary(CheckableDictionary dictionary)
		{
			if(dictionary != null)
			{
				// Keeps the current zid when the dictionary has none. The profileTypeSelf flag
				// picks the self or other tracking family.
				receiverZid = dictionary.GetString(ZidDataKey, receiverZid);
	
				if(dictionary.GetBool("profileTypeSelf"))
				{
					ztrackFamily = "profile_self";
				}
				else
				{
					ztrackFamily = "profile_other";
				}
			}
		}
		
		public void OnPress(bool isDown)
		{
			if(this.PressInsideSelf(isDown))
			{
				// Without a cached table feature, the replaceability check is skipped and the
				// popup opens.
				PokerTableFeature pokerTable = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
				if( pokerTable != null )
				{
					PlayerData player = pokerTable.GetPlayerDataAtSeat(seatNumber);
					TableGiftFeature gifts = PokerApp.instance.features.GetCached<TableGiftFeature>("TableGiftFeature");
					if(player != null
					   && gifts != null
					   && ! player.IsUser()
					   && gifts.IsNonReplaceableGift(player.giftId) )
					{
						return;
					}
				}

				ShowTableGiftPopup();
			}
		}
	
		private void ShowTableGiftPopup()
		{
			ExecuteOnClickZTrack();

			TableGiftFeature tableGiftFeature = PokerApp.instance.features.GetCached<TableGiftFeature>("TableGiftFeature");
			if(tableGiftFeature == null)
			{
				// When the gift feature is not cached yet, it is requested and
				// TableGiftFeatureLoaded creates the popup instead.
				PokerApp.instance.features.Request<TableGiftFeature>(TableGiftFeatureLoaded, true);
				return;
			}

			Singleton<PopupFactory>.instance.CreatePopup(tableGiftsPopupName, OnPopupLoaded);
		}

		private void TableGiftFeatureLoaded(TableGiftFeature giftsFeature)
		{
			Singleton<PopupFactory>.instance.CreatePopup(tableGiftsPopupName, OnPopupLoaded);
		}

		private void OnPopupLoaded(GameObject popup)
		{
			SetupOnViewZTrack(popup);
			SetupTableGiftPreSelection(popup);
		}

		private void SetupTableGiftPreSelection(GameObject popup)
		{
			if(popup == null)
			{
				Singleton<Log>.instance.Warning("TableGiftsButton.SetupTableGiftPreSelection: can't setup on a null popup!");
				return;
			}

			if(seatNumber != -1)
			{
				PokerTableFeature pokerTable = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
				PlayerData player = pokerTable.GetPlayerDataAtSeat(seatNumber);

				if(player != null)
				{
					// The seated player's zid replaces any zid set earlier through SetReceiverZid
					// or UpdateFromDictionary.
					SetReceiverZid(player.zid);
					TableGiftingController controller = popup.GetComponent<TableGiftingController>();
					if(controller != null)
					{
						controller.SetReceiverZid(receiverZid);
						if(player != null)
						{
							controller.ActivateGiftsHeader(player.IsUser());
						}
					}
				}
			}
		}

		private void SetupOnViewZTrack(GameObject popup)
		{
			if(popup != null)
			{
				// DontRequireReceiver lets a popup without an ExecuteOnViewZTrack handler pass
				// without Unity logging an error.
				popup.SendMessage("ExecuteOnViewZTrack", SendMessageOptions.DontRequireReceiver);
			}
		}

		public void ExecuteOnClickZTrack()
		{
			bool abortZTrack = false;

			string name = "social";
			string assetKey = null;
			string family = "gift_table";
			string parentContext = ZTrackUtil.CurrentGameMode();
			string gamemode = "store";
			string page = null;
			string action = "click";

			// No current game mode means the click is reported as a failed tracking call.
			if(parentContext == null)
			{
				abortZTrack = true;
			}

			if(abortZTrack)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(
					name, assetKey, family, parentContext, gamemode, page, action);
			}
			else
			{
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter(
					name, assetKey, family, parentContext, gamemode, page, action);
			}
		}
	}
}
