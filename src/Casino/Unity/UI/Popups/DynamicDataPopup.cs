/*
 * A popup that keeps a string-keyed data dictionary and broadcasts it to its own game object and
 * children as UpdateFromDictionary messages, optionally when it is displayed. A changed flag
 * records edits so callers can skip sending unchanged data. A broadcast can also clear the data
 * afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class DynamicDataPopup : Popup
	{
		[SerializeField]
		protected bool broadcastOnDisplayed;

		private Dictionary<string, object> popupData = new Dictionary<string, object>();

		/// <summary>
		/// This starts as true, so the first change-only broadcast still sends.
		/// </summary>
		private bool hasDataChanged = true;

		public void Add(string key, object value)
		{
			Add(key, value, true);
		}

		public void Add(string key, object value, bool overwriteExisting)
		{
			// When overwriteExisting is false, an existing key keeps its value and the changed
			// flag is not touched.
			if (overwriteExisting || !popupData.ContainsKey(key))
			{
				popupData[key] = value;
				hasDataChanged = true;
			}
		}

		public void Remove(string key)
		{
			if (popupData.ContainsKey(key))
			{
				popupData.Remove(key);
				hasDataChanged = true;
			}
		}

		public void RemoveAll()
		{
			popupData.Clear();
			hasDataChanged = true;
		}

		public void BroadcastData()
		{
			BroadcastData(false, false);
		}

		public void BroadcastData(bool onlyIfChanged, bool flushData)
		{
			if (!onlyIfChanged || hasDataChanged)
			{
				// DontRequireReceiver keeps objects that have no UpdateFromDictionary method from
				// raising an error.
				base.gameObject.BroadcastMessage("UpdateFromDictionary", new CheckableDictionary(popupData), SendMessageOptions.DontRequireReceiver);
				hasDataChanged = false;
				if (flushData)
				{
					popupData.Clear();
					// After a flush, the empty dictionary counts as changed, so the next
					// change-only broadcast sends it.
					hasDataChanged = true;
				}
			}
		}

		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			if (broadcastOnDisplayed)
			{
				BroadcastData();
			}
			return PopupDisplayedEventArgs.EmptyInstance;
		}

		protected override PopupDismissedEventArgs OnDismissed()
		{
			return PopupDismissedEventArgs.EmptyInstance;
		}
	}
}
