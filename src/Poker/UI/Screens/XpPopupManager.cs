using Wellezo.Casino;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.DailyDrip;
using Wellezo.Casino.Platform.SmartFox;
using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Poker.UI.Screens
{
	/// <summary>
	/// Class that manages the creation of XP popups
	/// </summary>
	public sealed class XpPopupManager : Wellezo.Casino.Unity.Behavior, IPoolable
	{
		[SerializeField] private string popupPrefabName;
		[SerializeField] private bool splitPopupsForDailyDripBonus;
		public int timeBetweenAnimations = 500;
		/// <summary>
		/// Pending XP amounts, one per popup, shown in arrival order.
		/// </summary>
		private Queue<int> experienceEarnedQueue;

		/// <summary>
		/// True while a delayed CreateXpPopup is pending or loading, so only one popup is in flight
		/// at a time.
		/// </summary>
		private bool xpPopupScheduled;
		/// <summary>
		/// Every popup this manager has shown, so returning the manager to the pool can recycle
		/// them too.
		/// </summary>
		private HashSet<GameObject> allCreatedPopups;

		/// <summary>
		/// Invoked when the object is retrieved from the pool
		/// </summary>
		public void OnRetrievedFromPool() { }

		/// <summary>
		/// Invoked when the object is returned to the object pool, use it to reset stats etc
		/// </summary>
		/// <param name="instance">instance to reset stats for</param>
		public void OnReturnedToPool(GameObject instance)
		{
			foreach(GameObject go in allCreatedPopups)
			{
				PrefabPoolManager.instance.Recycle(go);
			}

			allCreatedPopups.Clear();
		}

        /// <summary>
        /// Invoked on Unity's Awake() event
        /// </summary>
		private void Awake()
		{
			AssertTrue(!string.IsNullOrEmpty(this.popupPrefabName),
				"popupPrefabName is not set");

			this.experienceEarnedQueue = new Queue<int>();
            this.allCreatedPopups = new HashSet<GameObject>();			
			// Listen for session replacement, then register on the current session. That session
			// may be null here, and AddSessionResponseHandlers ignores null.
			Wellezo.Casino.Singleton<SmartfoxConnectionManager>.instance.newActiveSession += NewActiveSessionHandler;

			SmartfoxSession session = Wellezo.Casino.Singleton<SmartfoxConnectionManager>.instance.activeSession;
			AddSessionResponseHandlers(session);

		}

		private void OnDestroy()
		{
			// Unhook event handlers
			Wellezo.Casino.Singleton<SmartfoxConnectionManager>.instance.newActiveSession -= NewActiveSessionHandler;
			RemoveSessionResponseHandlers(Wellezo.Casino.Singleton<SmartfoxConnectionManager>.instance.activeSession);
			
			// Free up any popups that are waiting for display
			if (PrefabPoolManager.IsInstanceValid())
			{				
				// Drop pending pool requests so OnPopupLoaded is not called after this object is
				// destroyed.
				PrefabPoolManager.instance.RemovePrefabRequest(this);
			}

			// Cancels a delayed CreateXpPopup that has not run yet.
			CasinoUtility.CancelInvokeByRequester(this);
		}

		/// <summary>
		/// Handles the new xp earned packets from the server
		/// </summary>
		/// <param name="commandKey">the key of this smartfox response</param>
		/// <param name="packet">the smartfox packet</param>
		private void OnExperienceEarned(string commandKey, ISmartFoxPacket packet)
		{
			ExperienceEarned xpEarnedPacket = packet as ExperienceEarned;
			if (null == xpEarnedPacket)
			{
				return;
			}

			// A divider of 0 would divide by zero, so it falls back to 1, which gives a single
			// popup.
			int divider = 1;
			if (this.splitPopupsForDailyDripBonus)
			{
				DailyDripFeature dailyDrip = CasinoApp.instance.features.GetCached<DailyDripFeature>("DailyDrip");
				if (dailyDrip != null)
				{
					divider = dailyDrip.GetExperiencePopupDivider();
					if (divider == 0)
					{
						divider = 1;
					}
				}
			}
			// Splits the amount into divider popups, with the last one taking the remainder: 100
			// XP with divider 3 gives 33, 33, 34. If the amount is smaller than divider, each part
			// is 0, the loop is skipped and one popup shows the whole amount.
			int divideXpEarned = xpEarnedPacket.experienceEarned / divider;
			int xpEarnedByDivided = divideXpEarned * (divider - 1);

			for (int i = 0; i < xpEarnedByDivided; i += divideXpEarned)
			{
				this.experienceEarnedQueue.Enqueue(divideXpEarned);
			}
			this.experienceEarnedQueue.Enqueue(xpEarnedPacket.experienceEarned - xpEarnedByDivided);

			ScheduleXpPopup();
		}

		private void ScheduleXpPopup()
		{
			// Only one delayed creation exists at a time. OnPopupLoaded clears the flag and
			// reschedules, so popups follow one another timeBetweenAnimations apart.
			if (this.xpPopupScheduled || this.experienceEarnedQueue.Count == 0)
			{
				return;
			}
 
			this.xpPopupScheduled = true;
			CasinoUtility.InvokeAfterDelay(this, timeBetweenAnimations, CreateXpPopup);
		}

		private void CreateXpPopup()
		{
			PrefabPoolManager.instance.RequestInstance(this, this.popupPrefabName, this.gameObject.transform, OnPopupLoaded);
		}

		private void OnPopupLoaded(GameObject prefab)
		{
			prefab.transform.localPosition = Vector3.zero;

			XpPopup xpController = prefab.GetComponent<XpPopup>();
			if(xpController == null)
			{
				Wellezo.Casino.Singleton<Log>.instance.Error("XpPopupManager: Got an XP Popup with no XP Popup script");
				PrefabPoolManager.instance.Recycle(prefab);
				return;
			}

            allCreatedPopups.Add(prefab);
			
			xpController.startPosition = Vector3.zero;

			if (this.experienceEarnedQueue.Count == 0)
			{
                Wellezo.Casino.Singleton<Log>.instance.Warning("class=\"XpPopupManager\" method=\"OnPopupLoaded\" msg=\"XP popup triggered but no xp in queue any more.\"");
                return;
			}
		
			int xpEarnedValue = this.experienceEarnedQueue.Dequeue();
			xpController.textLabel.text = ExtensionMethods.ZLocalize("experience.earnedXp", xpEarnedValue);

            PlayMakerFSM fsm = prefab.GetComponent<PlayMakerFSM>();
            if (fsm != null)
            {
                fsm.SendEvent("Initialize");
            }
			
			// Cleared only after a value is dequeued, so the next popup is scheduled once this one
			// is set up.
			this.xpPopupScheduled = false;
			ScheduleXpPopup();
		}

		/// <summary>
		/// Handles the event for when the Smartfox connection manager was disconnect or lost the connection
		/// and connected to a new server with a fresh smartfox session.
		/// </summary>
		/// <param name="oldSession">the old active session</param>
		/// <param name="newSession">the new active session</param>
		private void NewActiveSessionHandler(SmartfoxSession oldSession, SmartfoxSession newSession)
		{
			// Move the xpEarned handler to the new session so packets keep arriving after a
			// reconnect.
			RemoveSessionResponseHandlers(oldSession);
			AddSessionResponseHandlers(newSession);
		}

		/// <summary>
		/// helper method to add smartfox session response handlers
		/// </summary>
		/// <param name="session">session to add event handlers to</param>
		private void AddSessionResponseHandlers(SmartfoxSession session)
		{
			if (session != null)
			{
				session.AddResponseHandler("xpEarned", OnExperienceEarned);
			}
		}

		/// <summary>
		/// helper method to remove smartfox session response handlers
		/// </summary>
		/// <param name="session">session to remove event handlers from</param>
		private void RemoveSessionResponseHandlers(SmartfoxSession session)
		{
			if (session != null)
			{
				session.RemoveResponseHandler("xpEarned", OnExperienceEarned);
			}
		}
	}
}
