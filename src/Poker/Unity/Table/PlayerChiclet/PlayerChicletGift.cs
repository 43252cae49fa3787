using UnityEngine;
using System.Collections;
using Wellezo;
using Wellezo.Casino;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.Table;
using Wellezo.Poker.Features;
using Wellezo.Poker.Table.State;
using Wellezo.Poker.Gifts;
using Wellezo.Poker.Player;
using Wellezo.Poker.Features.TableGifts;
using Wellezo.Poker.UI.Screens;

#if CASINO_LOG
using Log = Wellezo.Casino.Log;
#endif

namespace Wellezo.Poker.Unity.Table.PlayerChiclet
{
	public class PlayerChicletGift : SeatNumberListener, IEventListener
	{
		public const string Channel = "PlayerChicletGift";
		private const string Prefab_GiftTrailVFX = "VFX_gift_trail";

		enum GiftButtonState
		{
			Invisible,
			Clickable,
			Unclickable
		}

		[RequireField]
		[SerializeField]
		private BasicTableGift gift;
		private int seatNumber = -1;

		private TableGiftFeature tableGifts;
		private SeatManager seatManager;

		public string tableGiftReceivedEventName = "GiftReceived";
		private ICancelable tableGiftFeatureRequest = EmptyCancelable.Instance;

		private bool refreshRequired = false;
		private GameObject giftTrailVFX = null;

		[SerializeField]
		private float deliveryTime = 3f;
		[SerializeField]
		private float vfxPersistTime = 1.5f;
		[SerializeField]
		private iTween.EaseType tweenEaseType = iTween.EaseType.easeInOutCirc;

		System.Collections.Hashtable moveTweenHash;

		public void Start()
		{
			Singleton<Log>.instance.Channel(Channel, "Start called, setting up");
			PokerApp app = PokerApp.instance;
			
			tableGiftFeatureRequest = app.features.Request<TableGiftFeature>(TableGiftsReady, false);

			moveTweenHash = new System.Collections.Hashtable();
			moveTweenHash.Add("position", Vector3.zero);
			moveTweenHash.Add("time", deliveryTime);
			moveTweenHash.Add("delay", 0);
			moveTweenHash.Add("easetype", tweenEaseType);
			moveTweenHash.Add("looptype", iTween.LoopType.none);
			moveTweenHash.Add("oncomplete", "GiftArrived");
			moveTweenHash.Add("oncompletetarget", this.gameObject);
		}
		
		void OnEnable()
		{
			PokerTableFeature tableFeature = (PokerTableFeature)Wellezo.Casino.CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (tableFeature == null || tableFeature.tableStateMachine == null) 
			{
				Singleton<Log>.instance.Error("PlayerChicletGift.OnEnable could not subscribe to table game events");
				return;
			}
			
			tableFeature.tableStateMachine.SubscribeToAllEvents(this);
		}
		
		void OnDisable()
		{
			PokerTableFeature tableFeature = (PokerTableFeature)PokerApp.instance.features.GetCached<PokerTableFeature>();
			if (tableFeature != null && tableFeature.tableStateMachine != null)
			{
				tableFeature.tableStateMachine.UnsubscribeFromAllEvents(this);
			}

			KillVFX();
		}

		public void OnDestroy()
		{
			Singleton<Log>.instance.Channel(Channel, "Cleaning up instance");
			tableGiftFeatureRequest.Cancel();
			RemoveListeners();
			
			if (AssetManager.IsInstanceValid())
				AssetManager.instance.RemoveRequestHandlersForObject(this.gameObject);

			KillVFX();

			CasinoUtility.CancelInvokeByRequester(this);
			if ( PrefabPoolManager.IsInstanceValid() )
				PrefabPoolManager.instance.RemovePrefabRequest(this);
		}

		private void RemoveListeners()
		{
			Singleton<Log>.instance.Channel(Channel, "Removing listeners");
			TableState.BoughtGift -= OnBoughtGift;
		}

		private void TableGiftsReady(TableGiftFeature tableGifts)
		{
			Singleton<Log>.instance.Channel(Channel, "TableGiftsReady called");
			this.tableGifts = tableGifts;

			TableState.BoughtGift -= OnBoughtGift;
			TableState.BoughtGift += OnBoughtGift;

			StateChange();
		}

		private void UpdateGiftImage(PlayerData player)
		{
			if(tableGifts != null && player != null && player.giftId != -1)
			{
				GiftInfo giftInfo = tableGifts.GetGiftInfoForId(player.giftId);
				if (giftInfo != null)
				{
					Singleton<Log>.instance.Channel(Channel, "Updating gift image for gift id={0}, url={1}", giftInfo.id, giftInfo.pictureUrl);
					gift.UpdateGift(giftInfo.id, giftInfo.pictureUrl);
				}
			}
			else
			{
				gift.ResetGiftToDefaultGift();
			}
		}

		private void UpdateChicletState(PlayerData playerData, bool isUserSitting)
		{
			bool shouldGiftChicletBeVisible = false;
			bool shouldGiftChicletBeClickable = false;
			
			GiftButtonState updatedGiftButtonState = DetermineButtonState(playerData, isUserSitting);
			switch (updatedGiftButtonState)
			{
				case GiftButtonState.Clickable:
				{
					shouldGiftChicletBeVisible = true;
					shouldGiftChicletBeClickable = true;
					break;
				}
				case GiftButtonState.Unclickable:
				{
					shouldGiftChicletBeVisible = true;
					shouldGiftChicletBeClickable = false;
					break;
				}
				case GiftButtonState.Invisible:
				{
					shouldGiftChicletBeVisible = false;
					shouldGiftChicletBeClickable = false;
					break;
				}
				default:
				{
					Singleton<Log>.instance.Error("PlayerChicletGift.UpdateChicletState() encountered unsupported gift button state={0}", updatedGiftButtonState);
					break;
				}
			}
			gift.gameObject.SetActive(shouldGiftChicletBeVisible);
			gift.GetComponent<Collider>().enabled = shouldGiftChicletBeClickable;
		}

		public void OnBoughtGift(int fromSeat, int toSeat, int giftId)
		{
			Singleton<Log>.instance.Channel(Channel, "My seat number={0}, toSit={1}", seatNumber, toSeat);
			if (tableGifts == null)
			{
				Singleton<Log>.instance.Error("PlayerChicletGift: The TableGiftsFeature has not been loaded");
				return;
			}
			if (seatManager == null)
			{
				Singleton<Log>.instance.Channel(Channel, "SeatManager is null, gift won't be updated");
				return;
			}
			if (toSeat != seatNumber)
			{
				Singleton<Log>.instance.Channel(Channel, "Seat number doesn't match, gift won't be updated");
				return;
			}
			if (giftTrailVFX != null)
			{
				return;
			}

			GiftInfo giftInfo = tableGifts.GetGiftInfoForId(giftId);
			if (giftInfo == null)
			{
				Singleton<Log>.instance.Channel(Channel, "GetGiftInfoForId returned null, No gift was bought");
				return;
			}

			gift.UpdateGift(giftInfo.id, giftInfo.pictureUrl, delegate() 
			{
				Transform t = seatManager.GetSeatTransform(fromSeat);
				if (t == null)
				{
					Singleton<Log>.instance.Channel(Channel, "Gift recipeint seat was null! Gift will not animate!");
					return;
				}

				this.gift.gameObject.transform.position = t.position;
				moveTweenHash["position"] = this.gameObject.transform.position;
				iTween.MoveTo(this.gift.gameObject, moveTweenHash);
				if (giftTrailVFX == null)
				{
					PrefabPoolManager.instance.RequestInstance(this, Prefab_GiftTrailVFX, this.gift.transform, delegate(GameObject gameObj) 
					{
						this.giftTrailVFX = gameObj;
						this.giftTrailVFX.SetActive(true);
					});
				}

			} );
		}

		private void GiftArrived()
		{
			if (this.vfxPersistTime > 0)
			{
				CasinoUtility.InvokeAfterDelay(this, (long)(vfxPersistTime * 1000), KillVFX);
			}
			else
			{
				KillVFX();
			}
		}

		private void KillVFX()
		{
			if (this.giftTrailVFX != null)
			{
				giftTrailVFX.SetActive(false);
				PrefabPoolManager.instance.Recycle(giftTrailVFX);
				giftTrailVFX = null;
			}
		}

		public void OnGameEvent(string command, CheckableDictionary data)
		{
			StateChange();
		}

		private void StateChange()
		{
			PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
			if (tableFeature == null || tableFeature.table == null) 
			{
				Singleton<Log>.instance.Channel(Channel, "PlayerChicletGift.StateChange() - Table Feature is null. Chiclet gift image not updated.");
				return;
			}
			
			PlayerData player = tableFeature.GetPlayerDataAtSeat(seatNumber);
			if (player == null || gift != null && player.giftId != gift.giftId)
			{				
				UpdateGiftImage(player);
			}
			
			UpdateChicletState(player, tableFeature.table.isUserSeated);
		}

		public override void SetSeatNumber(int seatNumber)
		{
			this.seatNumber = seatNumber;
			StateChange();
		}

		public override void SetSeatManager(SeatManager manager)
		{
			seatManager = manager;
		}

		private GiftButtonState DetermineButtonState(PlayerData playerData, bool isUserSitting)
		{
			// Regardless of whether the user has a gift, do not show the gift button when the user doesn't have a player data object pertaining to them
			if (playerData == null)
			{
				return GiftButtonState.Invisible;
			}
			
			// If the player data exists, and the user is actively seated, the gift shall be clickable
			if (isUserSitting)
			{
				return GiftButtonState.Clickable;
			}
			
			// If the player data exists, and the user is not at the table, and the player is not eligible for a gift, remain invisible
			if (!gift.HasGiftImage())
			{
				return GiftButtonState.Invisible;
			}
			
			// From this point on, the player has a gift, but the user is not seated, so the icon should be unclickable
			return GiftButtonState.Unclickable;
		}
	}
}
