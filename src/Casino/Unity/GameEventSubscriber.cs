/*
 * Subscribes a set of PlayMaker FSMs to named events through AbstractFSMManager.currentInstance
 * while the component is enabled, and unsubscribes them when it is disabled. fsmsToSubscribe and
 * eventsPerFsm are parallel by index: entry i of eventsPerFsm lists the events for FSM i. The
 * isSubscribed flag stops a second subscribe or unsubscribe from running twice in a row.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.Unity
{
	public abstract class GameEventSubscriber : Behavior, ISerializationCallbackReceiver
	{		
		public PlayMakerFSM[] fsmsToSubscribe;
		[HideInInspector]
		public List<FsmEventList> eventsPerFsm;

		private bool isSubscribed = false;
		
		[System.Serializable]
		public class FsmEventList
		{
			public List<string> eventNames = new List<string>();
			
			public void Add(string eventName)
			{
				eventNames.Add(eventName);
			}
		}
		
		void OnEnable()
		{
			SubscribeAllFsms();
		}
		
		void OnDisable()
		{
			UnsubscribeAllFsms();
		}

		private void SubscribeAllFsms()
		{
			if (isSubscribed)
			{
				return;
			}

			// Without a manager, nothing is subscribed and the flag stays false, so a later
			// OnEnable tries again.
			if (AbstractFSMManager.currentInstance == null)
			{
				return;
			}
		
			// A count mismatch logs an error and subscribes nothing.
			if (fsmsToSubscribe.Length != eventsPerFsm.Count)
			{
				Log.instance.Error("Unequal count between which fsms to subscribe and what events to subscribe them to. gameObject=\"{0}\"", this.gameObject.name);
				return;
			}
			
			AbstractFSMManager fsmManager = AbstractFSMManager.currentInstance;
			
			for (int fsmCounter = 0, fsmLength =  fsmsToSubscribe.Length; fsmCounter < fsmLength; fsmCounter++)
			{
				PlayMakerFSM fsm = fsmsToSubscribe[fsmCounter];
				List<string> fsmEvents = eventsPerFsm[fsmCounter].eventNames;
				foreach (string eventName in fsmEvents)
				{
					fsmManager.SubscribeToEvent(eventName, fsm);
				}
			}
			
			isSubscribed = true;
		}

		private void UnsubscribeAllFsms ()
		{
			if (!isSubscribed)
			{
				return;
			}

			// If the manager is gone, there is nothing to unsubscribe from, so the flag is simply
			// cleared.
			if (AbstractFSMManager.currentInstance == null)
			{
				isSubscribed = false;
				return;
			}
		
			if (fsmsToSubscribe.Length != eventsPerFsm.Count)
			{
				Log.instance.Error("Unequal count between which fsms to subscribe and what events to subscribe them to. gameObject=\"{0}\"", this.gameObject.name);
				// On a count mismatch this returns with isSubscribed still true.
				return;
			}
			
			AbstractFSMManager fsmManager = AbstractFSMManager.currentInstance;
			for (int fsmCounter = 0, fsmLength =  fsmsToSubscribe.Length; fsmCounter < fsmLength; fsmCounter++)
			{
				PlayMakerFSM fsm = fsmsToSubscribe[fsmCounter];
				List<string> fsmEvents = eventsPerFsm[fsmCounter].eventNames;
				foreach (string eventName in fsmEvents)
				{
					fsmManager.UnsubscribeFromEvent(eventName, fsm);
				}
			}
			
			isSubscribed = false;
		}

		#region ISerializationCallbackReceiver implementation

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
		}
		#endregion
	}
}
