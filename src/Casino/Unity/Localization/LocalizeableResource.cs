/*
 * Base for components that pick a resource name by locale. Awake applies the device's current
 * locale and subscribes to locale changes. OnDestroy undoes the subscription and drops any pending
 * asset loads and next-frame calls made for this object. Subclasses decide what UpdateResource
 * does with the name.
 */
using UnityEngine;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Casino.Unity.Localization
{
	[System.Serializable]
	public class LocalizedResource
	{
		public string language;
		public string resource;
	}

	public abstract class LocalizeableResource : Behavior
    {
		public LocalizedResource[] resources;

		public void Awake()
		{
			UpdateResource(DeviceInfo.currentDevice.deviceLocale);
			DeviceInfo.currentDevice.localeChanged += LocaleChanged;
		}

        public void OnDestroy()
        {
			// Unsubscribing here keeps a destroyed component from being called on later locale
			// changes.
			DeviceInfo.currentDevice.localeChanged -= LocaleChanged;

			if(AssetManager.IsInstanceValid())
			{
				AssetManager.instance.RemoveRequestHandlersForObject(gameObject);
			}

			// Cancels next-frame callbacks that subclasses queued with this component as the
			// requester.
			CasinoUtility.CancelInvokeByRequester(this);
		}

		protected string GetResource(string localeString)
		{
			// Linear search that returns the first exact match. For example, with entries "en" and
			// "fr", locale "fr" gives the second entry's resource. No match gives null.
			foreach(LocalizedResource resource in resources)
			{
				if(resource.language.Equals(localeString))
				{
					return resource.resource;
				}
			}

			return null;
		}

		protected void LocaleChanged(object sender, DeviceBase.LocaleChangedEventArgs eventArgs)
		{
			UpdateResource(eventArgs.newLocale);
		}

		protected abstract void UpdateResource(string locale);
    }
}
