/*
 * Passes each new data dictionary a table cell receives to the cell's name label, portrait image
 * and optional selection toggle. It subscribes to the cell's DictionaryUpdated event in Awake and
 * unsubscribes in OnDestroy, and each updater reads its own entry from the same dictionary.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Unity.UserList
{
	public class UserListCellDictionaryUpdateListener : Behavior
	{
		[RequireField]
		[UnityEngine.SerializeField]
		private EventDynamicTableCell tableCell;
		
		[UnityEngine.SerializeField]
		[RequireField]
		private DictionaryLabelTextUpdater nameUpdater;

		[RequireField]
		[UnityEngine.SerializeField]
		private DictionaryImageUrlUpdater picUpdater;
		
		/// <summary>
		/// Optional: unlike the other three fields it has no RequireField, so OnDictionaryUpdate
		/// checks it for null before use.
		/// </summary>
		[UnityEngine.SerializeField]
		private DictionaryObjectActiveToggle selectedUpdater;

		/// <summary>
		/// Setup.
		/// </summary>
		public void Awake()
		{
			tableCell.DictionaryUpdated += this.OnDictionaryUpdate;
		}
		
		/// <summary>
		/// Cleanup.
		/// </summary>
		public void OnDestroy()
		{
			tableCell.DictionaryUpdated -= this.OnDictionaryUpdate;
		}
		
		/// <summary>
		/// Called when the dictionary is updated.
		/// </summary>
		/// <param name="dictionary">Checkable dictionary.</param>
		private void OnDictionaryUpdate(CheckableDictionary dictionary)
		{
			// Update the fields.
			this.nameUpdater.UpdateFromDictionary(dictionary);
			this.picUpdater.UpdateFromDictionary(dictionary);

			if (null != this.selectedUpdater)
			{
				this.selectedUpdater.UpdateFromDictionary(dictionary);
			}
		}
	} // class UserListCellDictionaryUpdateListener
} // namespace Wellezo.Poker.Unity.UserList
