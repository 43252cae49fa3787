/*
 * Holds back the popup's "loaded" report until its dynamic table's data source signals that it is
 * initialized. DoCustomLoad stores the popup instance and the completion callback. The data source
 * event later calls that callback with the stored instance and success.
 */
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Poker.UI.Popups
{
	public class DynamicTableViewPopupCustomLoad : PopupCustomLoad
	{
		public DynamicTableDataSource dynamicTableDataSource;

		private PopupLoaded customLoadCompleteCallback;
		private GameObject currentPopupInstance;

		// Use this for initialization
		public void Awake()
		{
			AssertTrue(( null != dynamicTableDataSource ), "this.dynamicTableDataSource was null", "DynamicTable", "popup");
			dynamicTableDataSource.dataSourceInitialized += TableViewInitialized;
		}

		public void OnDestroy()
		{
			dynamicTableDataSource.dataSourceInitialized -= TableViewInitialized;
		}

		/// <summary>
		/// Only records the arguments; completion is reported later by TableViewInitialized.
		/// </summary>
		public override void DoCustomLoad( GameObject popupInstance, PopupCustomLoad.PopupLoaded popupLoaded )
		{
			AssertTrue( (null != popupInstance), "popupInstance was null", "DynamicTable", "popup" );
			AssertTrue( !( null == popupLoaded), "popupLoaded was null", "DynamicTable", "popup" );

			this.customLoadCompleteCallback = popupLoaded;
			this.currentPopupInstance = popupInstance;
		}

		/// <summary>
		/// DoCustomLoad must run before the data source event fires, otherwise the callback
		/// assertion fails. The data source argument is ignored.
		/// </summary>
		private void TableViewInitialized( DynamicViewDataSource _usedUnused )
		{
			AssertTrue( !( null == this.customLoadCompleteCallback), "this.customLoadCompleteCallback was null", "DynamicTable", "popup" );
			this.customLoadCompleteCallback( this.currentPopupInstance, true);
		}
	}
}
