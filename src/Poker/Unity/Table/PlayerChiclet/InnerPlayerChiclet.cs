/*
 * Shows one seated player's picture on a chiclet and swaps it with a stats panel, and opens that
 * player's profile when pressed. SetSeatNumber feeds RefreshSeat and RefreshProfilePicture, which
 * load the picture and then start a timed cycle: stats after 3000, then the picture again after
 * another 3000. Swipes flip between the two faces at any time. While enabled, the chiclet listens
 * to every table state machine event and refreshes when a different zid sits in its seat. The
 * stats panel comes from a prefab built by statsLoader, and OnStatsLoaded keeps it in stats.
 */
namespace Wellezo.Poker.Unity.Table.PlayerChiclet
{
using System;
using System.Linq;
using UnityEngine;
using HutongGames.PlayMaker.Actions;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Player;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.Table;
using Wellezo.Poker.UI;
using Wellezo.Poker.UI.Screens;
using Wellezo.Poker.Unity.Profile;

public class InnerPlayerChiclet : SeatNumberListener, IEventListener, IPoolable
{
	public const string Channel="InnerPlayerChiclet";

	/// <summary>
	/// Records which face is shown. StateUnknown holds until ShowPlayerPicture or ShowPlayerStats
	/// first runs, and in that state OnStateChange reapplies neither face.
	/// </summary>
	enum InnerChicletState
	{
		StateUnknown,
		ShowingPicture,
		ShowingStats
	}

	/// <summary>
	/// -1 means no seat is assigned yet; OnStateChange and OnStatsLoaded do nothing seat-based
	/// while it holds.
	/// </summary>
	private int seatNumber = -1;
	/// <summary>
	/// The zid last loaded for this seat, which OnStateChange compares against the current occupant
	/// to spot a new player.
	/// </summary>
	private string zid = string.Empty;
	private BaseChicletStats stats;
	private CardSprite leftCardSprite;
	private CardSprite rightCardSprite;
	private int cardsLoaded;
	private TouchAndSwipeEvent swipeEvents;
	private InnerChicletState currentState;
	
	public GameObject picture;

	[SerializeField][RequireField] private ChicletProfilePicture profilePicture;
	[RequireField][SerializeField] public FeatureDependentPrefabLoader statsLoader;
	[SerializeField] public FadeableWidgetGroup fadeableWidgetGroup;
	/// <summary>
	/// Starts as EmptyCancelable so OnPress and OnDestroy can call Cancel without a null check.
	/// </summary>
	private ICancelable userProfileFeatureRequest = EmptyCancelable.Instance;

	void Start()
	{
		// We re-use the chiclets in the chair so it's probably a good idea that the chiclet forgets about the last known seated zid
		// Otherwise if the chiclet doesn't have a zid, we wrongly assume that no change should be made to the chiclet.
		zid = string.Empty;
		
		// Optimization, call during some long async operation (such as after the future loading in the chiclet stats)
		fadeableWidgetGroup.SetupWidgets();
		
		// OnStatsLoaded unsubscribes itself, so only the first instantiated stats prefab is taken.
		statsLoader.OnPrefabInstantiated += OnStatsLoaded;

		// Added at runtime; left and right swipes both go to the same toggle handler.
		swipeEvents = gameObject.AddComponent<TouchAndSwipeEvent>();
		swipeEvents.pickDistance = 15000f;
		swipeEvents.minSwipeDistance = 0.02f;
		swipeEvents.swipeLeft += HandleSwipeEvent;
		swipeEvents.swipeRight += HandleSwipeEvent;
	}

	/// <summary>
	/// Cancels the pending profile request and every delayed call queued with this chiclet as
	/// requester, so the picture/stats cycle cannot fire after destruction.
	/// </summary>
	void OnDestroy()
	{
		Log.instance.Channel(Channel, "InnerPlayerChiclet.OnDestroy: called. seatNumber={0}", seatNumber);
		this.userProfileFeatureRequest.Cancel();

		if (statsLoader!=null)
		{
			statsLoader.OnPrefabInstantiated -= OnStatsLoaded;
		}

		swipeEvents.swipeLeft -= HandleSwipeEvent;
		swipeEvents.swipeRight -= HandleSwipeEvent;

		CasinoUtility.CancelInvokeByRequester(this);
	}

	/// <summary>
	/// OnEnable and OnDisable pair up so that only an enabled chiclet receives OnGameEvent. If the
	/// table feature is missing, the method logs and does not subscribe.
	/// </summary>
	void OnEnable()
	{
		PokerTableFeature table = PokerApp.instance.features.GetCached<PokerTableFeature>();
		if (table == null || table.tableStateMachine == null)
		{
			Log.instance.Error("InnerPlayerChiclet encountered invalid table feature instance, could not subscribe to game events");
			return;
		}

		table.tableStateMachine.SubscribeToAllEvents(this);
	}

	void OnDisable()
	{
		PokerTableFeature table = PokerApp.instance.features.GetCached<PokerTableFeature>();
		if (table != null && table.tableStateMachine != null)
		{
			table.tableStateMachine.UnsubscribeFromAllEvents(this);
		}
	}

	/// <summary>
	/// The picture reloads only when the seat actually changes: going from -1 to 3 refreshes, while
	/// setting 3 again does nothing.
	/// </summary>
	public override void SetSeatNumber(int seatNumber)
	{
		Log.instance.Channel(Channel,"InnerPlayerChiclet.SetSeatNumber seatNumber={0}",seatNumber);

		int previousSeatNumber = this.seatNumber;
		this.seatNumber = seatNumber;
		
		RefreshSeat(previousSeatNumber != this.seatNumber);
	}

	private void RefreshSeat(bool refreshProfilePicture)
	{
		if (refreshProfilePicture)
		{
			RefreshProfilePicture();
		}
	}

	/// <summary>
	/// The old picture is cleared first, so an empty seat (player null) is left with no picture.
	/// The local user's own picture comes from user data and is registered for change notices. An
	/// unloadable URL falls back to the lever's default avatar, which is null if the lever is
	/// unset.
	/// </summary>
	private void RefreshProfilePicture()
	{
		if (profilePicture == null)
		{
			return;
		}

		profilePicture.ClearPlayerPicture();

		PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
		if (tableFeature == null)
		{
			Log.instance.Error("InnerPlayerChiclet.RefreshProfilePicture: Table feature is null");
			return;
		}

		PlayerData player = tableFeature.GetPlayerDataAtSeat(this.seatNumber);
		if (player == null)
		{
			Log.instance.Channel(Channel,"InnerPlayerChiclet.RefreshProfilePicture: Player is null at seat={0}", this.seatNumber);
			return;
		}

		// Stored so that OnStateChange can tell later whether someone else has taken the seat.
		this.zid = player.zid;

		// if the player is the local user use the user's data to display the profile pic
		string pictureUrl = player.largePictureUrl;
		if (player.IsUser() && CasinoApp.instance.user != null && CasinoApp.instance.user.userData != null)
		{
			pictureUrl = CasinoApp.instance.user.userData.picture;

			// the user's avatar can potentially change while the user is at the table, so register to be notified about it
			profilePicture.RegisterForUserProfilePictureChanged();
		}

		// if the picture url we have (from the player or from the user data) isn't loadable, use a default
		if (BehaviorSingleton<AssetManager>.instance.AssetIsLoadable(pictureUrl) == false)
		{
			pictureUrl = CasinoApp.instance.levers.Get<string>("feature.UnifiedClient.defaultAvatarPictureBig", null);
		}

		profilePicture.LoadPlayerPicture(pictureUrl);

		// Always starts on the picture and then queues the switch to stats.
		ShowPlayerPicture();
		CasinoUtility.InvokeAfterDelay(this, 3000, ShowPlayerStatsFor3Seconds);
	}

	/// <summary>
	/// If the stats have not loaded yet, ShowPlayerStats returns early, but the return to the
	/// picture is still queued.
	/// </summary>
	private void ShowPlayerStatsFor3Seconds()
	{
		ShowPlayerStats();
		CasinoUtility.InvokeAfterDelay(this, 3000, ShowPlayerPicture);
	}

	/// <summary>
	/// A one-shot handler. It fills the stats only if a seat is known, then hides the loader so the
	/// picture stays the visible face.
	/// </summary>
	private void OnStatsLoaded(GameObject statsObject)
	{
		statsLoader.OnPrefabInstantiated -= OnStatsLoaded;
		stats = statsObject.GetComponent<BaseChicletStats>();
		Behavior.AssertTrue(stats != null, "this.stats was null", "Chiclet", "table");
		if (this.seatNumber != -1)
		{
			stats.DisplayStats(this.seatNumber);
		}

		statsLoader.gameObject.SetActive(false);
	}

	/// <summary>
	/// Any previous profile request is cancelled, so at most one callback is pending. The click is
	/// tracked separately from the profile callback, which later looks the seat up again.
	/// </summary>
	private void OnPress(bool isDown)
	{
		if(!this.PressInsideSelf(isDown))
		{
			return;
		}

		this.userProfileFeatureRequest.Cancel();
		this.userProfileFeatureRequest = CasinoApp.instance.features.Request<UserProfile>(RetrievedProfileFeature, false);
		
		PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>();
		if (tableFeature == null)
		{
			Log.instance.Error("Table feature not set in InnerPlayerChiclet OnPress");
			return;
		}

		PlayerData player = tableFeature.GetPlayerDataAtSeat(this.seatNumber);
		if (player == null)
		{
			Log.instance.Error("Player not set in InnerPlayerChiclet OnPress");
			return;
		}

		if(player.IsUser())
		{
			TrackSelfProfileClick();
		}
		else
		{
			TrackOtherProfileClick();
		}

	}

	private void RetrievedProfileFeature(UserProfile userProfile)
	{
		PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>();
		if (tableFeature == null)
		{
			Log.instance.Error("[Inner Player Chiclet] Trying to get profile at seat={0}, but no PokerTableFeature found!", this.seatNumber);
			return;
		}

		PlayerData player = tableFeature.GetPlayerDataAtSeat(this.seatNumber);
		if (player == null)
		{
			Log.instance.Error("[Inner Player Chiclet] Trying to get profile at seat={0}, but no player data found!", this.seatNumber);
			return;
		}

		// The zid is expected as two colon-separated parts. For example, "1:12345" gives Snid 1
		// and Uid "12345"; with fewer than two parts, the error is logged.
		string[] zidArr = player.zid.Split(new char[]{':'});
		if(zidArr.Length >= 2)
		{
			userProfile.ShowProfileForUser(new Snid(Convert.ToInt32(zidArr[0])), new Uid(zidArr[1]), player);
		}
		else
		{
			Log.instance.Error("[Inner Player Chiclet] Invalid zid={0}", player.zid);
		}
	}

	/// <summary>
	/// Any face other than ShowingPicture, StateUnknown included, switches to the picture.
	/// </summary>
	private void HandleSwipeEvent()
	{
		if (currentState == InnerChicletState.ShowingPicture)
		{
			ShowPlayerStats();
		}
		else
		{
			ShowPlayerPicture();
		}
	}

	/// <summary>
	/// Does nothing until the stats prefab exists. It redraws only when the loader object was
	/// hidden, so repeated calls do not redraw.
	/// </summary>
	public void ShowPlayerStats()
	{
		if (stats == null)
		{
			return;
		}

		currentState = InnerChicletState.ShowingStats;
		picture.SetActive(false);
		
		// force reloading the stats since we might have disabled them earlier
		if (!statsLoader.gameObject.activeSelf)
		{
			statsLoader.gameObject.SetActive(true);
			stats.DisplayStats(this.seatNumber);
		}
	}

	public void ShowPlayerPicture()
	{
		currentState = InnerChicletState.ShowingPicture;
		picture.SetActive(true);

		// Before the stats have loaded, the loader object is left active.
		if (stats != null)
		{
			statsLoader.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The command and data are ignored; every table event leads to the same seat re-check.
	/// </summary>
	public void OnGameEvent(string command, CheckableDictionary data)
	{
		OnStateChange();
	}
	
	private void OnStateChange()
	{
		// the PokerTableFeature should have been created on the state above
		PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
		if (this.seatNumber == -1)
		{
			// this player chiclet might not be has been assigned a seat number yet, so don't do anything
			return;
		}

		PlayerData player = tableFeature.GetPlayerDataAtSeat(this.seatNumber);
		if(player == null)
		{
			// Clearing zid means the next player to sit has a zid that differs from it, which
			// triggers a picture refresh.
			this.zid = null;
		}
		else if (player.zid != this.zid && profilePicture != null)
		{
			// the player's zid has changed, such as when someone has been kicked
			RefreshSeat(true);
		}

		// Reapplies the current face so that its visibility matches after any refresh.
		if (currentState == InnerChicletState.ShowingPicture)
		{
			ShowPlayerPicture();
		}
		else if (currentState == InnerChicletState.ShowingStats)
		{
			ShowPlayerStats();
		}
	}

	#region implement IPoolable
	public void OnRetrievedFromPool()
	{
	}

	/// <summary>
	/// Undoes RefreshProfilePicture's picture load and its avatar-change registration before the
	/// chiclet is reused.
	/// </summary>
	public void OnReturnedToPool(GameObject instance)
	{
		if (profilePicture != null)
		{
			profilePicture.ClearPlayerPicture();
			profilePicture.UnregisterForUserProfilePictureChanged();
		}
	}
	#endregion

	/// <summary>
	/// Any missing piece (location, friend feature, table feature or player) turns the call into a
	/// failure report. If the zid cannot be parsed, subtype1 stays null but the counter is still
	/// sent.
	/// </summary>
	private void TrackOtherProfileClick()
	{
		bool trackFailure = false;

		string family = "social";
		string genus = null;
		string phylum = "profile_other";
		string context = ZTrackUtil.CurrentLocation();
		string detail = null;
		string subtype1 = null;
		const string type = "click";

		if(context == null)
		{
			trackFailure = true;
		}

		FriendListFeature friendsFeature = PokerApp.instance.features.GetCached<FriendListFeature>();
		if(friendsFeature == null)
		{
			trackFailure = true;
		}
		else
		{
			Snid currentPlayerSnid = null;
			Uid currentPlayerUid = null;
			
			PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>();
			if (tableFeature == null)
			{
				trackFailure = true;
			}
			else 
			{
				PlayerData player = tableFeature.GetPlayerDataAtSeat(seatNumber);
				if(player == null)
				{
					trackFailure = true;
				}
				else if (SnidUid.SnidUidFromZid(player.zid, out currentPlayerSnid, out currentPlayerUid))
				{
					bool isFriend = friendsFeature.IsFriend(currentPlayerSnid, currentPlayerUid);
					subtype1 = isFriend ? "friend" : "no_relation";
				}
			}
		}

		if(trackFailure)
		{
			ZTrackPhpWrapper.FailedToMakeZTrackCall(family, genus, phylum, context, detail, subtype1, type, null);
		}
		else
		{
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter(family, genus, phylum, context, detail, subtype1, type, null, null);
		}
	}

	/// <summary>
	/// Only the current location is needed here; a null location is reported as a failed call.
	/// </summary>
	private void TrackSelfProfileClick()
	{
		string family = "social";
		string genus = null;
		string phylum = "profile_self";
		string context = ZTrackUtil.CurrentLocation();
		string detail = null;
		string subType1 = null;
		const string type = "click";

		if (context == null)
		{
			ZTrackPhpWrapper.FailedToMakeZTrackCall(family, genus, phylum, context, detail, subType1, type, null);
		}
		else
		{
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter(family, genus, phylum, context, detail, subType1, type, null, null);
		}
	}
}
}
