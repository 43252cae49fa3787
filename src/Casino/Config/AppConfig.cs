/*
 * Holds app-wide settings as a serialized singleton asset: the app class, Crittercism app ids for
 * each platform and build, hosts, the loading-screen prefab, the server list, feature levers and
 * allowed fonts.
 */
using System.Collections.Generic;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using UnityEngine;

namespace Wellezo.Casino.Config
{
    public class AppConfig : ScriptableObjectSingleton<AppConfig>
    {
        /// <summary>
        /// These constants give the asset's file name and the folder it is stored in.
        /// </summary>
        public const string SettingsFilename = "AppConfig.asset";
        public const string SettingsPath = "Games/Poker/Resources";

        public string appClass;
        public string crittercismIosProductionAppId;
        public string crittercismIosStagingAppId;
        public string crittercismAndroidProductionAppId;
        public string crittercismAndroidStagingAppId;
        public string crittercismKindleProductionAppId;
        public string crittercismKindleStagingAppId;
        public List<string> slicesHosts;
        public string LoadingScreenPrefab;
        public ServerList serverList = new ServerList();
        public string[] featureLevers;
        public List<Font> allowedFonts;
    }
}
