/*
 * Base for data sources that notify views when they have been initialized or refreshed. Subclasses
 * call the protected Fire methods, which pass this source to any subscribers and do nothing
 * without subscribers. Subclasses report readiness through IsInitialized.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI
{
	public abstract class DynamicViewDataSource : Behavior
	{
        public delegate void DataSourceInitializedHandler(DynamicViewDataSource dataSource);
        public event DataSourceInitializedHandler dataSourceInitialized;

        public delegate void DataSourceRefreshedHandler(DynamicViewDataSource dataSource);
        public event DataSourceRefreshedHandler dataSourceRefreshed;

        protected void FireInitializedEvent()
        {
            if (dataSourceInitialized != null)
            {
                dataSourceInitialized(this);
            }
        }

        protected void FireRefreshEvent()
        {
            if(dataSourceRefreshed != null)
            {
                dataSourceRefreshed(this);
            }
        }

        public abstract bool IsInitialized();
	}
}
