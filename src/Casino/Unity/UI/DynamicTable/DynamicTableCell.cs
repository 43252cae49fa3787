/*
 * Table cell that passes its data dictionary to components through UpdateFromDictionary messages,
 * and uses an empty dictionary when given null.
 */
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI.DynamicTable {
	public class DynamicTableCell : Behavior {
		[HideInInspector]
		public int dataIndex;

		// And the parent table view.
		[HideInInspector]
		public DynamicTableView parentTableView;

		public void InitWithDictionary(CheckableDictionary dictionary) {
			if(dictionary == null) {
				dictionary = new CheckableDictionary();
			}

			BroadcastDictionaryUpdate(dictionary);
		}

		public void ResetWithDictionary(CheckableDictionary dictionary) {
			if(dictionary == null) {
				dictionary = new CheckableDictionary();
			}

			// Reset also sends to the cell's own object before broadcasting. Because the broadcast
			// includes the root, root components receive the data twice. Init only broadcasts.
			gameObject.SendMessage("UpdateFromDictionary", dictionary, SendMessageOptions.DontRequireReceiver);
			BroadcastDictionaryUpdate(dictionary);
		}

		/// <summary>
		/// Subclasses can override this to change how the dictionary reaches the cell's objects.
		/// </summary>
		protected virtual void BroadcastDictionaryUpdate(CheckableDictionary dictionary) {
			gameObject.BroadcastMessage("UpdateFromDictionary", dictionary, SendMessageOptions.DontRequireReceiver);
		}
	}
}
