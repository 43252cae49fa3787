/*
 * Shows a "no gifts" label only while its table data source has no cells, and checks again
 * whenever that source is initialized or refreshed.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using UnityEngine;
using Wellezo.Casino.Unity.UI.DynamicTable;

namespace Wellezo.Poker.UI.Screens
{
	public class NoGiftLabel : Behavior
	{
		public UILabel noGiftLabel;
		public DynamicTableDataSource currentDataSource;

		private void Start()
		{
			if (noGiftLabel == null)
			{
				// Falls back to a UILabel on the same object when none was assigned. If that is
				// also missing, CheckNoGiftLabel does nothing.
				noGiftLabel = gameObject.GetComponent<UILabel>();

				if (null == noGiftLabel)
				{
					Singleton<Log>.instance.Error("NoGiftLabel.Start did not find a component of type={0} on object={1}, adding one", typeof(UILabel), gameObject.name);
				}
			}

			currentDataSource.dataSourceInitialized += DataSourceRefreshed;
			currentDataSource.dataSourceRefreshed += DataSourceRefreshed;
			CheckNoGiftLabel();
		}

		private void OnDestroy()
		{
			if (currentDataSource != null)
			{
				currentDataSource.dataSourceInitialized -= DataSourceRefreshed;
				currentDataSource.dataSourceRefreshed -= DataSourceRefreshed;
			}
		}

		public void DataSourceRefreshed(Wellezo.Casino.Unity.UI.DynamicViewDataSource dataSource)
		{
			if (dataSource != null && currentDataSource != dataSource)
			{
				// Follows whichever source raised the event. A source that isn't a
				// DynamicTableDataSource leaves currentDataSource null, which enables the label.
				currentDataSource = dataSource as DynamicTableDataSource;
			}

			CheckNoGiftLabel();
		}

		private void CheckNoGiftLabel()
		{
			if (null == noGiftLabel)
			{
				return;
			}

			noGiftLabel.enabled = (null == currentDataSource || !(0 < currentDataSource.GetCellCount()));
		}
	}
}
