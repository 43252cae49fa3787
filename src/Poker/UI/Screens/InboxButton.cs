/*
 * Keeps the inbox button's gift count badge current and opens the received chip gifts popup. Start
 * registers the Inbox router destination, a press requests it, and ShowInbox answers by creating
 * the popup. The badge is updated from two sources: the chip gifts feature's received list,
 * counted in full, and, once the popup exists, its data source's unclaimed count on each refresh
 * or initialization.
 */
using System;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.ChipGift;
using Wellezo.Poker.Unity.ChipGifts;
using UnityEngine;

namespace Wellezo.Poker.UI.Screens
{
	public class InboxButton : Behavior
	{
		public UISprite notification;
		public UILabel notificationLabel;
		private int notificationWidthDifference;
		private const string inboxDestination = "Inbox";

		private ChipGiftsTableDataSource dataSource;
		private ChipGiftsFeature chipGiftsFeature;

		private ICancelable chipGiftsFeatureRequest = EmptyCancelable.Instance;

		public InboxButton()
		{
		}

		public void Start()
		{
			Singleton<PokerRouter>.instance.AddDestination("Inbox", new PokerRouter.DestinationDelegate(ShowInbox));
			// Padding between the badge sprite and its label, measured once at Start, so the
			// sprite can grow with the label later.
			notificationWidthDifference = notification.width - notificationLabel.width;
			chipGiftsFeatureRequest = CasinoApp.instance.features.Request<ChipGiftsFeature>(new System.Action<ChipGiftsFeature>(this.ChipGiftsFeatureReady), false);
		}

		private void ChipGiftsFeatureReady(ChipGiftsFeature chipGiftsFeature)
		{
			this.chipGiftsFeature = chipGiftsFeature;
			this.chipGiftsFeature.ChipGiftsReceived += new ChipGiftsFeature.ChipGiftsReceivedHandler(this.OnChipGiftsReceived);
			this.chipGiftsFeature.GetChipGifts();
		}

		private void OnChipGiftsReceived(CheckableList chipGifts)
		{
			// The badge shows the size of the whole received list, whereas the popup's data source
			// reports only unclaimed gifts.
			UpdateBadgeCount(chipGifts.Count);
		}

		private void UpdateBadgeCount(int count)
		{
			if(notificationLabel == null || notification == null)
			{
				return;
			}

			// Zero or a negative count hides both; otherwise the label shows the number.
			if(count > 0)
			{
				notificationLabel.text = count.ToString();
				notificationLabel.enabled = true;
				notification.enabled = true;
				// Width is label plus padding but never less than the height; with padding 20, a
				// label 14 wide on a 36-high sprite gives max(34, 36) = 36.
				notification.width = System.Math.Max(notificationLabel.width + notificationWidthDifference, notification.height);
			}
			else
			{
				notificationLabel.enabled = false;
				notification.enabled = false;
			}
		}

		public void OnPress(bool isDown)
		{
			if(this.PressInsideSelf(isDown))
			{
				// No data is sent; ShowInbox does not read it.
				Singleton<PokerRouter>.instance.RequestDestination("Inbox", null);
			}
		}

		public void OnDestroy()
		{
			Singleton<PokerRouter>.instance.RemoveDestination("Inbox");
			// Handlers are removed from the last popup's data source and from the feature so
			// neither keeps calling a destroyed button.
			if(dataSource != null)
			{
				dataSource.dataSourceRefreshed -= new DynamicViewDataSource.DataSourceRefreshedHandler(DataSourceChanged);
				dataSource.dataSourceInitialized -= new DynamicViewDataSource.DataSourceInitializedHandler(DataSourceChanged);
			}
			if(chipGiftsFeature != null)
			{
				chipGiftsFeature.ChipGiftsReceived -= new ChipGiftsFeature.ChipGiftsReceivedHandler(OnChipGiftsReceived);
			}
			
			chipGiftsFeatureRequest.Cancel();
			
		}

		public void ShowInbox(string destination, object data)
		{
			Singleton<PopupFactory>.instance.CreatePopupWithLoadingOverlay("ChipGiftsReceived", new PopupFactory.PopupLoadedHandler(this.PopupCreated), false);
		}

		public void PopupCreated(GameObject popup)
		{
			// Each new popup replaces the tracked data source; a popup without one sets it to
			// null, leaving the feature as the only source.
			dataSource = popup.GetComponentInChildren<ChipGiftsTableDataSource>();
			if(dataSource != null)
			{
				dataSource.dataSourceRefreshed += new DynamicViewDataSource.DataSourceRefreshedHandler(DataSourceChanged);
				dataSource.dataSourceInitialized += new DynamicViewDataSource.DataSourceInitializedHandler(DataSourceChanged);
			}
		}

		private void DataSourceChanged(DynamicViewDataSource tableDataSource)
		{
			// Only a chip gifts data source updates the badge; other sources are ignored.
			ChipGiftsTableDataSource chipGiftsTableDataSource = tableDataSource as ChipGiftsTableDataSource;
			if(chipGiftsTableDataSource != null)
			{
				UpdateBadgeCount(chipGiftsTableDataSource.GetUnclaimedChipGiftsCount());
			}
		}
	}
}
