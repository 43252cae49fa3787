using UnityEngine;
using System.Collections.Generic;
using Wellezo.Core.Util;


namespace Wellezo.Casino.Unity.UI.Popups
{
	/// <summary>
	/// Class that handles the display of Popup objects in specific sequence
	/// </summary>
	public class PopupDisplayer : Behavior
	{
		public const string Channel = "PopupDisplayer";

		const int ImmediatePopupDepth = 10;
		const int NormalPopupDepth = 50;
		const int DeltaDepthMultiplier = 1;

		/// <summary>
		/// The collections (barrels, queues)
		/// </summary>
		[SerializeField]
		protected List<PopupCollection> collections;

		/// <summary>
		/// A reference to the default collection, which is already stored at runtime
		/// </summary>
		[SerializeField]
		protected PopupCollection defaultCollection;

		/// <summary>
		/// Map a collection with the Popup object currently active from said collection
		/// </summary>
		private Dictionary<string, Popup> activePopupPerCollection;

		private void InitializeActivePopupPerCollection()
		{
			if (null != this.activePopupPerCollection)
			{
				// Returning early makes repeated calls harmless and keeps any existing entries.
				return;
			}

			// if default collection is not part of the collections list, add it there
			if (false == this.collections.Contains(this.defaultCollection))
			{
				// Awake sorts before this runs, so a default collection appended here sits after
				// all the sorted ones, whatever its priority.
				this.collections.Add(this.defaultCollection);
			}

			this.activePopupPerCollection = new Dictionary<string, Popup>();
		}

		/// <summary>
		/// Sorts the collections by priority. The collection with the highest priority value will be displayed first
		/// </summary>
		private void SortCollections()
		{
			// sort collections by internal priority
			this.collections.Sort(
				delegate(PopupCollection lhs, PopupCollection rhs) {
				// rhs is compared to lhs, so the order is descending. For example, priorities 1,
				// 5, 3 become 5, 3, 1. List.Sort is not stable, so the order of equal priorities
				// is not fixed.
				return rhs.collectionPriority.CompareTo(lhs.collectionPriority);
			});
		}

		/// <summary>
		/// Displays the popup from collection, and removes it from the queue/barrel
		/// </summary>
		/// <returns>The popup from collection.</returns>
		/// <param name="collection">Collection/Barrel reference.</param>
		/// <param name="context">Context reference.</param>
		private bool DisplayPopupFromCollection(PopupCollection collection,
												PopupContext context, 
												List<Popup> attemptedPopups)
		{
			// if this collection already has a popup displaying (not showing, but displaying)
			// that means the collection is already in use, so we need to check the next collection
			if (this.activePopupPerCollection.ContainsKey(collection.collectionTag) && null != this.activePopupPerCollection[collection.collectionTag])
			{
				return false;
			}

			// Reaching here means this collection has no active popup. The popup is taken out of
			// the collection before any decision, so each branch below either shows it, puts it
			// back or discards it.
			Popup p = collection.GetAndRemoveNext();

			// no more popup in the collection
			if (null == p)
			{
				return false;
			}

			// If we already checked the popup and need to loop back
			if (null == attemptedPopups)
			{
				// Null only on the first call. The same list is then passed down the recursion, so
				// a stored popup that comes round again ends it.
				attemptedPopups = new List<Popup>();
			}

			// we are caught in a loop and should not show this popup
			if (attemptedPopups.Contains(p))
			{
				collection.Add(p);
				return false;
			}

			Log.instance.Channel(Channel, "Deciding how to display popup " + p.gameObject.name);

			// at this point we have a popup, lets handle it
			switch (context.DecideDisplayAction(p))
			{
				case PopupContext.DisplayAction.Show:
				{
					p.gameObject.SetActive(true);
					p.Display();
					context.OnPopupDisplayActionTaken(p, PopupContext.DisplayAction.Show);

					Log.instance.Channel(Channel, "Displaying {0} at priority {1}", p.gameObject.name, collection.collectionPriority);
					return true;
				}

				// since the policy recommends to ask the popup's descision
				case PopupContext.DisplayAction.Preference:
				{
					Log.instance.Channel(Channel, "Using preference for {0} at priority {1}", p.gameObject.name, collection.collectionPriority);

					if (p.storePreference == Popup.StorePreference.Discard)
					{
						p.Discard();
						context.OnPopupDisplayActionTaken(p, PopupContext.DisplayAction.Discard);
					}
					else
					{
						attemptedPopups.Add(p);
						collection.Add(p);
						context.OnPopupDisplayActionTaken(p, PopupContext.DisplayAction.Store);
					}

					// and try to display next one
					return this.DisplayPopupFromCollection(collection, context, attemptedPopups);
				}

				case PopupContext.DisplayAction.Store:
				{
					Log.instance.Channel(Channel, "Storing {0} at priority {1}", p.gameObject.name, collection.collectionPriority);
					// Marking it as attempted is what stops the recursion once every remaining
					// popup in the collection has been stored.
					collection.Add(p);
					attemptedPopups.Add(p);
					context.OnPopupDisplayActionTaken(p, PopupContext.DisplayAction.Store);

					// and try to display next one
					return this.DisplayPopupFromCollection(collection, context, attemptedPopups);
				}

				case PopupContext.DisplayAction.Discard:
				{
					Log.instance.Channel(Channel, "Discarding {0} at priority {1}", p.gameObject.name, collection.collectionPriority);
					// A discarded popup is not added to attemptedPopups, since it never comes back
					// into the collection.
					p.Discard();
					context.OnPopupDisplayActionTaken(p, PopupContext.DisplayAction.Discard);

					// and try to display next one
					return this.DisplayPopupFromCollection(collection, context, attemptedPopups);
				}
			}

			// Reached only for an action value not handled by the cases above.
			return false;
		}


		/// <summary>
		/// Get a collection from a popup
		/// </summary>
		/// <returns>The popup collection.</returns>
		/// <param name="popup">Popup.</param>
		private PopupCollection GetPopupCollection(Popup popup)
		{
			PopupCollection foundCollection = null;
			foreach (PopupCollection collection in this.collections)
			{
				// The first matching collection in sorted order wins.
				if (collection.collectionTag.Equals(popup.collectionTag))
				{
					foundCollection = collection;
					break;
				}
			}

			// no collection tag match, use the default collection
			if (null == foundCollection)
			{
				foundCollection = this.defaultCollection;
				// The tag is rewritten so later lookups by popup.collectionTag use the default
				// collection's key.
				popup.collectionTag = this.defaultCollection.collectionTag;
			}

			return foundCollection;
		}

		/// <summary>
		/// Determines whether the popup is flagged as an error popup
		/// </summary>
		/// <param name="popup">Popup.</param>
		private bool IsErrorPopup(Popup popup)
		{
			// Uses ordinal, case-sensitive string equality, so only the exact value marks an error
			// popup.
			return (popup.GetMetadata(PopupManager.ErrorPopupMetadataKey) == PopupManager.ErrorPopupMetadataValue);
		}

		/// <summary>
		/// Sure we can just make it a Singleton, but it's way easier to test it this way.
		/// for development, we can test different PopupDisplayer in a same scene, instead of
		/// having to restart the game.
		/// </summary>
		public void Awake()
		{
			// The first instance to wake wins. Later ones destroy their own GameObject and
			// register nothing.
			if (null != PopupManager.instance.popupDisplayer)
			{
				Log.instance.Warning("Trying to instantiate a Popup Displayer when one is already in use. Destroying the newer instance");
				Destroy(this.gameObject);
				return;
			}

			PopupManager.instance.popupDisplayer = this;

			this.SortCollections();
			this.InitializeActivePopupPerCollection();
			// Keeps the displayer and its queues alive across scene loads.
			DontDestroyOnLoad(this.gameObject);
		}

		/// <summary>
		/// Displays the next popup in the popup manager, and make it the current one. Right now it only
		/// picks from a barrel (for immediate popups)
		/// </summary>
		public virtual void DisplayNextPopup(PopupContext context)
		{
			// calculate the minimum priority collection we can display
			// start off from 0 priority collection
			int lastPriority = -1;

			foreach (KeyValuePair<string, Popup> pair in this.activePopupPerCollection)
			{
				PopupCollection collection = this.GetPopupCollection(pair.Value);
				if (collection.collectionPriority > lastPriority)
				{
					lastPriority = collection.collectionPriority;
				}
			}

			Log.instance.Channel(Channel, "Initial collection priority {0}", lastPriority);

			// Collections are in descending priority. Once one falls below lastPriority, all later
			// ones do too.
			foreach (PopupCollection collection in this.collections)
			{
				// if this collection is lower priority than the last displayed collection, stop
				if (collection.collectionPriority < lastPriority)
				{
					Log.instance.Channel(Channel, "Blocked collection={0} from displaying because collectionPriority={1} < lastPriority={2}", collection.collectionTag, collection.collectionPriority, lastPriority);
					break;
				}

				if (this.DisplayPopupFromCollection(collection, context, null))
				{
					// The first collection that shows something raises the bar. For example, with
					// collections 5, 3, 1 and nothing active: if 5 shows, lastPriority becomes 5
					// and 3 and 1 are blocked. If 5 is empty, 3 may show and then 1 is blocked.
					lastPriority = collection.collectionPriority;
				}
			}

			Log.instance.Channel(Channel, "Removing collections < priority={0}", lastPriority);
			// Keys are collected first because dismissing can remove entries through
			// OnPopupDismissed, and changing a dictionary while enumerating it throws.
			List<string> removals = new List<string>();

			foreach (KeyValuePair<string, Popup> pair in this.activePopupPerCollection)
			{
				PopupCollection collection = this.GetPopupCollection(pair.Value);
				if (collection.collectionPriority < lastPriority)
				{
					removals.Add(pair.Key);
				}
			}

			foreach (string collection in removals)
			{
				Log.instance.Channel(Channel, "Removing popup for collection={0}", collection);
				this.activePopupPerCollection[collection].Dismiss();
			}
		}

		/// <summary>
		/// Looks through each collection for a popup that is currently being displayed
		/// that will not block us from moving backward and dismisses the popup
		/// </summary>
		/// <returns>true if a popup has been found and dismissed, false otherwise</returns>
		public virtual bool DismissFirstNonBlockingPopup()
		{
			// Walks in priority order and dismisses only the first non-blocking popup found. A
			// blocking popup is skipped, not a stop.
			foreach (PopupCollection collection in this.collections)
			{
				// Awake makes PopupManager.instance.popupDisplayer refer to the surviving
				// displayer.
				Popup popup = PopupManager.instance.popupDisplayer.GetActivePopupForCollection(collection);

				if (null != popup && !popup.IsBlocking())
				{
					popup.Dismiss();
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Notifies the back button pressed.
		/// </summary>
		/// <returns><c>true</c>, if back button pressed was notifyed, <c>false</c> otherwise.</returns>
		public virtual bool NotifyBackButtonPressed()
		{
			bool aButtonHasBeenPressed = false;

			// Only one popup gets the back press: the first non-blocking one in priority order.
			// This returns false when there is none.
			foreach (PopupCollection collection in this.collections)
			{
				Popup popup = PopupManager.instance.popupDisplayer.GetActivePopupForCollection(collection);

				if (null != popup && !popup.IsBlocking())
				{
					popup.BackButtonPressed();
					aButtonHasBeenPressed = true;
					break;
				}
			}

			return aButtonHasBeenPressed;
		}

		/// <summary>
		/// Looks through each collection for a popup that is currently being displayed
		/// that is blocking us from moving backward
		/// </summary>
		/// <returns>true if a blocking popup has been found, false otherwise</returns>
		public virtual bool HasBlockingPopup()
		{
			foreach (PopupCollection collection in this.collections)
			{
				Popup popup = PopupManager.instance.popupDisplayer.GetActivePopupForCollection(collection);

				if (null != popup && popup.IsBlocking())
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Enqueues the popup to the last index in the collection it belongs to
		/// or in the default collection the popup has no collection tag
		/// </summary>
		/// <param name="popup">Popup.</param>
		public void EnqueuePopup(Popup popup)
		{
			if (null == popup)
			{
				Log.instance.Error("PopupDisplayer.EnqueuePopup called with invalid popup parameter, aborting");
				return;
			}

			// This may move the popup to the default collection's tag before its depth or slot is
			// worked out.
			PopupCollection collection = this.GetPopupCollection(popup);

			// do the depth assignment based on the whether we need to show the popup immediately
			// vs load it after a wait popup is dismissed
			if (Popup.WaitBehavior.Immediate == popup.waitBehavior)
			{
				// depth, meaning z axis, of the popup is determined by how many active immediate popups we currently have shown

				// check to see if we are able to show the popup
				int newDepth = this.GetDepthForNextImmediatePopup();
				// A popup outside the camera's clip range is dismissed here and never added to a
				// collection.
				if (!CanShowPopupAtDepth(newDepth))
				{
					Log.instance.Error(
						"PopupDisplayer.EnqueuePopup can't show the popup beyond camera clipping planes. Dismissing the popup={0}. Depth of the popup is={1}",
						popup.popupName,
						newDepth);

					popup.Dismiss();

					return;
				}
				else
				{
					popup.transform.SetZ(newDepth);
				}

				// check to see if we can keep active popup in queue again. This wil make our
				// current popup to be hidden, and our new popup to be displayed. If our new popup
				// is dismissed, the hidden popup will be again displayed again
				// NOTE: blocking popup will not displayed again if they are already dismissed,
				// since they are not in either stack or queue
				Popup p;
				// Immediate popups displace the collection's active popup. Wait popups never do.
				if (this.activePopupPerCollection.TryGetValue(collection.collectionTag, out p)
					&& null != p)
				{
					// if the popup wants to be discarded, discard it
					if (p.storePreference == Popup.StorePreference.Discard)
					{
						p.Dismiss();
					}
					else
					{
						// remove it from active popups, add it to the collection
						this.activePopupPerCollection.Remove(collection.collectionTag);
						collection.Add(p);

						// and disable it
						p.Disable();
					}
				}
			}
			else
			{
				// check to see if we are able to show the popup
				int newDepth = this.GetDepthForNextWaitPopups();
				if (!CanShowPopupAtDepth(newDepth))
				{
					Log.instance.Error(
						"PopupDisplayer.EnqueuePopup can't show the popup beyond camera clipping planes. Dismissing the popup={0}. Depth of the popup is={1}",
						popup.popupName,
						newDepth);

					popup.Dismiss();

					return;
				}
				else
				{
					popup.transform.SetZ(newDepth);
				}
			}

			// add the popup to its collection and deactivate it until it is displayed
			collection.Add(popup);
			// Stays disabled until DisplayPopupFromCollection activates it and calls Display.
			popup.Disable();
		}

		// Checks if we are able to add popup to given depth (z coordinate)
		private bool CanShowPopupAtDepth(int newDepth)
		{
			// Both bounds are inclusive. Camera.main is null when no camera is tagged MainCamera.
			if (newDepth < Camera.main.nearClipPlane
					|| newDepth > Camera.main.farClipPlane)
			{
				Log.instance.Error(
					"NewDepth of the popup will be={0}, which is beyond the clipping plane of the camera. Camera near clip plane={1} and Camera far clip plane={2}. Popup won't be shown to the user.",
					newDepth,
					Camera.main.nearClipPlane,
					Camera.main.farClipPlane);

				return false;
			}

			return true;
		}

		private int GetDepthForNextImmediatePopup()
		{
			// Each active popup with the same wait behaviour moves the next one 1 unit closer to
			// the camera than 50.
			return NormalPopupDepth - (this.GetNumberOfActivePopupsForWaitBehavior(Popup.WaitBehavior.Immediate) * DeltaDepthMultiplier);
		}

		private int GetDepthForNextWaitPopups()
		{
			return NormalPopupDepth - (this.GetNumberOfActivePopupsForWaitBehavior(Popup.WaitBehavior.Wait) * DeltaDepthMultiplier);
		}

		private int GetNumberOfActivePopupsForWaitBehavior(Popup.WaitBehavior popupWaitBehavior)
		{
			int numberOfPopup = 0;

			// looks like we are going through one popup from each popup collection. That's fine, since we
			// can assume that only one popup will be active from any specific type (based on wait behavior)
			foreach (KeyValuePair<string, Popup> pair in this.activePopupPerCollection)
			{
				// Counts at most one popup per collection, since the dictionary holds one popup
				// per tag.
				if (pair.Value.waitBehavior == popupWaitBehavior)
				{
					numberOfPopup++;
				}
			}

			return numberOfPopup;
		}

		/// <summary>
		/// Gets the first active popup found across the collections
		/// </summary>
		/// <returns>The active popup.</returns>
		public Popup GetActivePopup()
		{
			// grab the keys so we can modify the collection as we iterate over it (changing the value for a key)
			string[] keys = new string[this.activePopupPerCollection.Keys.Count];
			this.activePopupPerCollection.Keys.CopyTo(keys, 0);

			// The order is dictionary enumeration order, not collection priority. Returns null
			// when there are no entries.
			for (int i = 0, maxCount = keys.Length; i < maxCount; ++i)
			{
				string key = keys[i];
				Popup popup = this.activePopupPerCollection[key];

				if (null != popup)
				{
					return popup;
				}
			}

			return null;
		}

		/// <summary>
		/// Call this when you initialize a popup displayer in game to add the active popup immediately!
		/// </summary>
		public void AddAlreadyDisplayingPopup(Popup popup)
		{
			// Goes through the same path as a display event, so the popup replaces any active
			// entry for its collection.
			this.OnPopupDisplayed(popup, null);
		}

		/// <summary>
		/// Callback for when the popup context is changed (for example, from shop to bonus game), and 
		/// stores all active popups
		/// </summary>
		/// <param name="oldContext"></param>
		/// <param name="newContext"></param>
		public void OnSwitchingContext(PopupContext oldContext, PopupContext newContext)
		{
			string oldContextName = string.Empty;
			if (null != oldContext)
			{
				oldContextName = oldContext.identifier;
			}

			string newContextName = string.Empty;
			if (null != newContext)
			{
				newContextName = newContext.identifier;
			}

			Log.instance.Channel(Channel, "OnSwitchingContext old={0} new={1}", oldContextName, newContextName);

			// we should already know which popup context we should store into
			this.StoreAllPopups(oldContext);
		}

		// Stores all popups currently being displayed by this PopupDisplayer into given context
		public void StoreAllPopups(PopupContext oldContext)
		{
			string oldContextName = string.Empty;
			if (null != oldContext)
			{
				oldContextName = oldContext.identifier;
			}

			Log.instance.Channel(Channel, "StoreAllPopups oldContext={0}", oldContextName);

			// Active popups are gathered first, then every collection is drained, so nothing is
			// left queued.
			List<Popup> popupsToStore = new List<Popup> (this.activePopupPerCollection.Values);

			// Also go ahead and empty our queue, and store everything
			foreach (PopupCollection collection in this.collections)
			{
				Popup p = collection.GetAndRemoveNext();
				while (null != p)
				{
					popupsToStore.Add(p);
					p = collection.GetAndRemoveNext();
				}
			}

			foreach (Popup popup in popupsToStore)
			{
				if (null == popup)
				{
					continue;
				}

				// if we are currently displaying any popup, and the popup does not want to go through any transition, simply transition it
				if (popup.isDisplaying && (popup.transitionBehavior == Popup.TransitionBehavior.KeepDisplaying))
				{
					PopupManager.instance.TransitionPopup(popup);
				}

				// else simply store it if it wants to be stored
				else if (popup.storePreference == Popup.StorePreference.Store)
				{
					PopupManager.instance.StorePopups(popup);
					popup.Disable();
				}

				// and in remaining case, just discard it
				else
				{
					popup.Discard();
				}
			}
			// Cleared after the loop so no popup stays recorded as active once its collection has
			// been emptied.
			this.activePopupPerCollection.Clear();
		}

		/// <summary>
		/// Returns the active popup for the default collection
		/// </summary>
		/// <returns>The active popup for default collection.</returns>
		public Popup GetActivePopupForDefaultCollection()
		{
			return this.GetActivePopupForCollection(this.defaultCollection.collectionTag);
		}

		/// <summary>
		/// Return the active popup for a specified collection
		/// </summary>
		/// <returns>The active popup for collection.</returns>
		/// <param name="collection">Collection.</param>
		public Popup GetActivePopupForCollection(PopupCollection collection)
		{
			return this.GetActivePopupForCollection(collection.collectionTag);
		}

		/// <summary>
		/// Return the active popup for a specified collection
		/// </summary>
		/// <returns>The active popup for collection.</returns>
		/// <param name="collectionTag">Collection tag.</param>
		public Popup GetActivePopupForCollection(string collectionTag)
		{
			Popup result;
			// Gives null when the tag has no entry. A null tag throws.
			this.activePopupPerCollection.TryGetValue(collectionTag, out result);
			return result;
		}

		/// <summary>
		/// Dismisses all active popups that are not error popups
		/// </summary>
		public void ClearAllNonErrorPopups()
		{
			bool shouldRepeat;
			// Dismissing can display the next queued popup through OnPopupDismissed, which fills
			// the dictionary again. The loop ends only when a pass dismisses nothing.
			do
			{
				shouldRepeat = false;

				// go get popups and iterate over the cache, since the dismiss actually removes
				// the popup from the list (activePopupPerCollection)
				Popup[] popups = new Popup[this.activePopupPerCollection.Values.Count];
				this.activePopupPerCollection.Values.CopyTo(popups, 0);

				foreach (Popup popup in popups)
				{
					if (null != popup && false == this.IsErrorPopup(popup))
					{
						popup.Dismiss();
						shouldRepeat = true;
					}
				}
			} while (shouldRepeat);
		}

		/// <summary>
		/// Keeps dismissing active non-blocking popups until none is left
		/// </summary>
		public void ClearAllPopups()
		{
			// Blocking popups are never dismissed here and remain active.
			while (true == this.DismissFirstNonBlockingPopup())
			{
				// nothing else
			}
		}
		
		/// <summary>
		/// Callback for when Popup has been displayed on the screen. Set the given popup as our currently active popup for
		/// purpose of blocking, stacking, dismissal etc.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void OnPopupDisplayed(Popup sender, PopupDisplayedEventArgs e)
		{	
			foreach (PopupCollection collection in this.collections)
			{
				if (collection.collectionTag == sender.collectionTag)
				{
					// Replaces any popup already recorded for this collection.
					this.activePopupPerCollection[sender.collectionTag] = sender;
					return;
				}
			}

			// if we are here, then we are not using a custom collection specifed by the popup, so use the default
			this.activePopupPerCollection[this.defaultCollection.collectionTag] = sender;
		}

		/// <summary>
		/// Callback for when popup is dismissed. Clear the activePopupPerCollection to denote no currently active popup,
		/// and call to display the next popup. Nothing is done if there were not active popup previously
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void OnPopupDismissed(Popup sender, PopupDismissedEventArgs e)
		{
			// Only a displaying popup clears an entry. The next popup is asked for in every case.
			if (sender.isDisplaying)
			{	
				if (this.activePopupPerCollection.ContainsKey(sender.collectionTag))
				{
					this.activePopupPerCollection.Remove(sender.collectionTag);
				}
				else
				{
					// It is possible for a popup to be dismissed without it being the displayer's active popup (for example, if it has never been displayed and is immediately dismissed
					// because there is a blocking popup currently being displayed), so in this situation we need to remove the instance from the defaultCollection key
					this.activePopupPerCollection.Remove(this.defaultCollection.collectionTag);
				}
			}			

			PopupManager.instance.DisplayNextPopup();
		}

		/// <summary>
		/// Determines if there is an active popup being displayed
		/// </summary>
		/// <returns><c>true</c> if this instance is popup active; otherwise, <c>false</c>.</returns>
		public bool IsPopupActive()
		{
			// True whenever any collection has an entry.
			return this.activePopupPerCollection.Count > 0;
		}
	}
}
