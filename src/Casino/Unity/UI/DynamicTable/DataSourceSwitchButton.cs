/*
 * Button that hands its data source to a table view when it is pressed. At Start it logs an error
 * and deactivates itself if either reference is missing.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.DynamicTable {
	public class DataSourceSwitchButton : Behavior
	{
		public DynamicTableDataSource dataSource;
		public DynamicTableView tableView;
		
		private void Start ()
		{
			if (dataSource == null)
			{
				Log.instance.Error("DataSourceSwitchButton doesn't have a data source. Turning off.");
				gameObject.SetActive(false);
				return;
			}
			
			if (tableView == null)
			{
				Log.instance.Error("DataSourceSwitchButton doesn't have a table view. Turning off.");
				gameObject.SetActive(false);
				return;
			}
		}
		
		private void OnPress (bool isDown)
		{
			// Acts only on release, and only when the touch's current object is still this button.
			if(!isDown && UICamera.currentTouch.current == gameObject)
			{
				tableView.SetDataSource (dataSource);
			}
		}
	}
}
