#if !UNITY_IPHONE
using System;
using System.Collections.Generic;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Casino.Tracking.Crittercism
{
	[CrashReporterAttribute(CrashReporterAttribute.Platform.Android, CrashReporterAttribute.ReporterType.OnlineTracker)]
	public class AndroidCrashReporter : IDisposable, ICrashReporter
	{
		public AndroidCrashReporter()
		{
		}

		public bool enabled
		{
			set { CrittercismAndroid.SetOptOut(!value); }
		}

		public void Init()
		{
			bool kindleDevice = DeviceInfo.currentDevice.platformId == DeviceBase.PlatformId.KindleTablet;
			string key = kindleDevice ? ScriptableObjectSingleton<AppConfig>.instance.crittercismKindleProductionAppId : ScriptableObjectSingleton<AppConfig>.instance.crittercismAndroidProductionAppId;
			CrittercismAndroid.Init(key);
		}

		public void Dispose()
		{
		}

		public void SetUserMetaData(string key, string value)
		{
			CrittercismAndroid.SetMetadata(new string[] {key}, new string[] {value});
		}

		public void SetUserMetaData(Dictionary<string,string> metaData)
		{
			string[] keys = new string[metaData.Count];
			string[] values = new string[metaData.Count];
			int i = 0;
			foreach (var metaDataEntry in metaData)
			{
				keys[i] = metaDataEntry.Key;
				values[i] = metaDataEntry.Value;
				i++;
			}
			CrittercismAndroid.SetMetadata(keys, values);
		}

		public void SetUserId(string id)
		{
			CrittercismAndroid.SetUsername(id);
		}

		public void LeaveBreadcrumb(string breadcrumb)
		{
			CrittercismAndroid.LeaveBreadcrumb(breadcrumb);
		}

        public void FilterUrls(List<string> urls)
        {
            CrittercismAndroid.FilterUrls(urls);
        }
    }
}
#endif
