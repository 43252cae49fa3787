/*
 * Keeps a serialized list of competitor app entries as a singleton asset. GetAndroidPackages
 * builds a name-to-package dictionary from that list the first time it is called and caches it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using UnityEngine;

#endregion

namespace Wellezo.Casino.Config
{
	public class CompetitorAppTrackingConfig : ScriptableObjectSingleton<CompetitorAppTrackingConfig>
	{
        public const string SettingsFilename = "CompetitorAppTrackingConfig.asset";
        public const string SettingsPath = "Games/Poker/Resources";

		[SerializeField]
		List<AppInfo> config;

		[NonSerialized]
		Dictionary<string, string> androidCache;

		public Dictionary<string, string> GetAndroidPackages ()
		{
			// Once built, the same dictionary is returned on every later call. Changes to config
			// after the first call do not show up, and all callers share one mutable instance.
			if (androidCache != null)
			{
				return androidCache;
			}
			androidCache = new Dictionary<string, string>();
			foreach (AppInfo info in config)
			{
				// For a duplicate name the first entry is kept and the duplicate is logged. The
				// check comes before the empty-package check, so a repeated name whose earlier
				// entry was skipped for lacking a package is added without being logged.
				if (androidCache.ContainsKey(info.appName))
				{
					Log.instance.Error("class=\"CompetitorAppTrackingConfig\" method=\"ToDictionary\" msg=\"duplicated app name\" appName=\"{0}\"", info.appName);
					continue;
				}
				if (string.IsNullOrEmpty(info.androidPackageName))
				{
					continue;
				}
				androidCache.Add(info.appName, info.androidPackageName);
			}
			return androidCache;
		}
	}
	
	[Serializable]
	public class AppInfo
	{
		public string appName;
		public string androidPackageName;
		public List<string> iosURI;
	}
}
