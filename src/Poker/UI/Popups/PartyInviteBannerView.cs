/*
 * View for the party invite banner that drives a PlayMaker FSM. The controller calls its display
 * methods, which set FSM variables and send FSM events. The FSM calls back through
 * OnFsmInviteResponse and OnFsmNotifyJoinNewTable, which raise the events the controller listens
 * to. FSM variables are looked up by name once and cached, and LogInviteBannerEvent reports
 * tracking events labelled with the seated state of the last invite shown.
 */
namespace Wellezo.Poker.UI.Popups
{
	using HutongGames.PlayMaker;
	using System.Collections.Generic;
	using UnityEngine;
	using Wellezo.Casino.Tracking.ZTrack;
	using Wellezo.Casino.Unity;
	using Wellezo.Casino.Unity.UI.Popups;
	using Wellezo.Casino.Utility;
	using Wellezo.Poker.StatTracking;

	public class PartyInviteBannerView : Behavior
	{
		/// <summary>
		/// These must match the variable names defined in the FSM.
		/// </summary>
		private const string FsmOtherPlayerName = "otherPlayerName";
		private const string FsmIsPlayerSitting = "isPlayerSitting";
		private const string FsmOtherAcceptedInvite = "otherAcceptedInvite";
		private const string FsmOtherDeclinedInvite = "otherDeclinedInvite";

		public BannerPopup bannerPopup;

		[SerializeField]
		private PlayMakerFSM fsm;

		[SerializeField]
		private GameObject profilePictureGameObject;

		public delegate void InviteResponseHandler(bool isAccepted);
		public event InviteResponseHandler InviteResponse;

		public delegate void NotifyJoinNewTableHandler();
		public event NotifyJoinNewTableHandler NotifyJoinNewTable;

		private bool isPlayerSitting;

		/// <summary>
		/// Guards the one-time lookup, which may run from Start or from the first DisplayInvite,
		/// whichever comes first.
		/// </summary>
		private bool isFsmVariableCacheValid = false;
		private FsmString fsmOtherPlayerName;
		private FsmBool fsmOtherAcceptedInvite;
		private FsmBool fsmOtherDeclinedInvite;
		private FsmBool fsmIsPlayerSitting;

		#region Monobehavior Overrides

		private void Awake()
		{
			AssertTrue(bannerPopup != null, "PartyInviteBannerView bannerPopup is not set");
			AssertTrue(fsm != null, "PartyInviteBannerView fsm is not set");
			AssertTrue(profilePictureGameObject != null, "PartyInviteBannerView profilePictureGameObject is not set");
		}

		private void Start()
		{
			CacheFsmVariables();
		}

		#endregion Monobehavior Overrides

		#region Public Methods

		private void CacheFsmVariables()
		{
			if (isFsmVariableCacheValid)
			{
				return;
			}

			FsmVariables fsmVariables = fsm.FsmVariables;
			fsmOtherPlayerName = fsmVariables.GetFsmString(FsmOtherPlayerName);
			fsmOtherAcceptedInvite = fsmVariables.GetFsmBool(FsmOtherAcceptedInvite);
			fsmOtherDeclinedInvite = fsmVariables.GetFsmBool(FsmOtherDeclinedInvite);
			fsmIsPlayerSitting = fsmVariables.GetFsmBool(FsmIsPlayerSitting);

			isFsmVariableCacheValid = true;
		}

		public void DisplayInvite(bool isPlayerSitting, string firstName, string picUrl)
		{
			// Called here because the controller calls DisplayInvite from the banner creation
			// callback, which can happen before Start has run.
			CacheFsmVariables();

			fsmOtherPlayerName.Value = firstName;
			this.isPlayerSitting = isPlayerSitting;

			string stateName = this.isPlayerSitting ? "PokerOnPartyInviteDisplayForSitter" : "PokerOnPartyInviteDisplayForSpectator";
			// The event name selects the sitter or spectator display path in the FSM.
			fsm.SendEvent(stateName);

			fsmIsPlayerSitting.Value = this.isPlayerSitting;

			Dictionary<string, object> pictureValues = new Dictionary<string, object>();
			pictureValues["profilePictureUrl"] = picUrl;
			// The picture URL is sent as a message inside a dictionary; DontRequireReceiver means
			// no error is raised when nothing on that object handles UpdateFromDictionary.
			profilePictureGameObject.SendMessage("UpdateFromDictionary", new CheckableDictionary(pictureValues), SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>
		/// Uses the cached FSM variables without filling the cache, so DisplayInvite or Start must
		/// have run first.
		/// </summary>
		public void DisplayOtherResponseStatus(bool accepted)
		{
			if (accepted)
			{
				fsm.SendEvent("PokerOnPartyInviteOtherAccepted");
				fsmOtherAcceptedInvite.Value = true;
			}
			else
			{
				fsm.SendEvent("PokerOnPartyInviteOtherDeclined");
				fsmOtherDeclinedInvite.Value = true;
			}
		}

		public void DisplayBannerAccepted()
		{
			fsm.SendEvent("PokerOnPartyInvitePlayerAlreadyAccepted");
		}

		#endregion Public Methods

		#region FSM Handling
		
		public void OnFsmInviteResponse(bool accepted)
		{
			// Copying the delegate to a local before the null check stops a handler removed
			// between the check and the call from causing a null invocation.
			PartyInviteBannerView.InviteResponseHandler onInviteResponse = InviteResponse;
			if (onInviteResponse != null)
			{
				onInviteResponse(accepted);
			}
		}

		public void OnFsmNotifyJoinNewTable()
		{
			NotifyJoinNewTableHandler onNotifyJoinNewTable = NotifyJoinNewTable;
			if (onNotifyJoinNewTable != null)
			{
				onNotifyJoinNewTable();
			}
		}

		#endregion FSM Handling

		#region PartyInviteBannerController Interface

		public void OnPartyInviteReplyReceived(string fromZid, bool accepted)
		{
			DisplayOtherResponseStatus(accepted);
		}

		public void OnPartyDead()
		{
			fsm.SendEvent("PokerOnPartyInvitePartyDead");
		}

		#endregion PartyInviteBannerController Interface

		public void LogInviteBannerEvent(string classname, string genus)
		{
			// The family comes from the seated flag of the most recent DisplayInvite; before any
			// call it is false, which gives joiner.
			string family = isPlayerSitting ? "sitter":"joiner";

			ZTrackReport ztrackEvent = new ZTrackReport();
			ztrackEvent.Counter(ZTrackConst.Counter.flow);
			ztrackEvent.Kingdom(ZTrackConst.Kingdom.popup_dialog);
			ztrackEvent.PhylumStrict(ZTrackUtil.CurrentLocation());
			ztrackEvent.Class(classname);
			ztrackEvent.Family(family);
			ztrackEvent.Genus(genus);
			ztrackEvent.Report();
		}
	}
}
