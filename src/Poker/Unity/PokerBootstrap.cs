#define CASINO_LOG

using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Localization;
using Wellezo.Casino.Performance;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.Zoom;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Tracking.ZTrack.Tracker;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.Memory;
using Wellezo.Casino.Unity.Notifications;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Core.ZLogger;
using Wellezo.Poker.Features.PlayerPreferences;
using Wellezo.Poker.Features.ClassicXPromo;
using Wellezo.Casino.FacebookAppId;
using Log = Wellezo.Casino.Log;

namespace Wellezo.Poker.Unity
{
    public class PokerBootstrap : Bootstrap
    {
        // if either width or height is greater than or equal to this value, we will consider the device to be higher rez
        private const int LowQualityThresholdPixels = 1281;

        // if device has less memory than this value, we consider the device to be low rez
        private const int LowQualityMemoryThreshold = 512;

        private const string ZTrackCounter = "app_entry";
        private const string DefaultAnonymousId = "1";

        [SerializeField]
        public GameObject loadingScreen;

        public string overrideLanguage = string.Empty;

        public override void BootstrapAwake()
        {
            SetUpQualitySetting();
            SetUpScreenOrientation();

            ScreenManager.instance.SetLoadingScreenObject(loadingScreen);
            ScreenManager.instance.ForceShowLoadingScreen();

            MemoryChecker.Initialize();

            using (AutoMarker.AutoMark("DiskCache")) { DiskCache.instance.Initialize(); }
            DiskCache.instance.RegisterCacheStrategy("LRU", new LRUCacheStrategy());

            // this is bad, because we're sort of needlessly coupling things to profile pictures, but I don't want to introduce 
            // more risk than we already are
            ProfilePictureCacheStrategy.RegisterCacheStrategy();

            using (AutoMarker.AutoMark("LocLoad"))
            {
                Wellezo.Casino.Localization.Manager.instance.SetToSystemLanguage();
            }

            Wellezo.Core.ZLogger.Config.RegisterAppender("logappender", new LogAppender());
#if CASINO_LOG
            Wellezo.Core.ZLogger.Config.Current = new Wellezo.Core.ZLogger.Config(new Wellezo.Core.ZLogger.Config.LogConfig[]
            {
				new Wellezo.Core.ZLogger.Config.LogConfig(true, LogLevel.Trace, ".*", new HashSet<string>(){ "logappender" }, new HashSet<string>())
            });
#endif

            ZTrackPhpWrapper.instance.AppendCounter(
                    ZTrackCounter, // counter
                    DeviceInfo.currentDevice.uniqueDeviceId, // uid
                    DeviceInfo.currentDevice.appVersion.ToString(), // build
                    DeviceInfo.currentOperatingSystem.osVersion, // os_version
                    DeviceInfo.currentDevice.deviceModel.Replace(",", string.Empty) //device_model
                    );

            InitSfxPacketCollection();
            InitZoomPacketCollection();

            CasinoNotificationManager.instance.CheckForNotificationsOnStartup();
            CasinoNotificationManager.instance.CancelAllScheduledLocalNotifications();

            CrashDetector.instance.Init();
            StatTracking.CrashFlow.SetupCrashFlow();
            EmulatorTracking.instance.Initialize();
            FeatureRefreshListener.instance.Init();

            // kick off get preAuth and then within it, login
            CasinoApp.instance.features.Request<Wellezo.Casino.Unity.Config.PreAuthAppConfig>(EstablishUserSession, false);

			// initialize feature here to access Facebook App IDs
			InitializeFacebookAppIdFeature();
        }

        private void InitSfxPacketCollection()
        {
            using (AutoMarker.AutoMark("SFXPacketParsing"))
            {
                UnityEngine.Object sfxData = Resources.Load("sfxdata");
                TextAsset sfxAsset = sfxData as TextAsset;
                if (null == sfxAsset)
                {
                    Singleton<Log>.instance.Error("PokerBootstrap.InitSFxPacketCollection could not load sfxdata resource, aborting");
                    return;
                }

                SmartFoxPacketCollection.InitializeFromJson(sfxAsset.text);
            }
        }

        private void InitZoomPacketCollection()
        {
            using (AutoMarker.AutoMark("ZoomPacketParsing"))
            {
                UnityEngine.Object zoomData = Resources.Load("zoomdata");
                TextAsset zoomAsset = zoomData as TextAsset;
                if (null == zoomAsset)
                {
                    Singleton<Log>.instance.Error("PokerBootstrap.InitZoomPacketCollection could not load zoomdata from resources, aborting");
                    return;
                }

                ZoomPacketCollection.InitializeFromJson(zoomAsset.text);
            }
        }


        protected override void EnableChannelLogs()
        {
        }

        private void InitializeFacebookAppIdFeature()
        {
			CasinoApp.instance.features.Request<FacebookAppIdFeature>(false);
        }

        #region Quality Settings

        private void SetUpQualitySetting()
        {
           
            string setting = string.Empty;
            if (IsDeviceLowRez())
            {
                setting = "HalfRezNoAA";

                QualitySettingHelpers.SetQualitySettingByName(setting);
                
                // register the usage of low resolution. Currently used by Casino Asset Service to decide whether to use 2x textures.
                CasinoApp.instance.levers.Set("isLowResolutionDevice", true);
            }
            else
            {
                setting = "FullRezNoAA";

                QualitySettingHelpers.SetQualitySettingByName(setting);
                
                CasinoApp.instance.levers.Set("isLowResolutionDevice", false);
            }
			Singleton<Log>.instance.Channel(Channel, "Set quality setting to setting={0} memory={1} screenWidth={2} screenHeight={3}",
                setting, SystemInfo.systemMemorySize, Screen.width, Screen.height);
        }

        private bool IsDeviceLowRez()
        {
            long memoryInMegabytes = SystemInfo.systemMemorySize;

            return memoryInMegabytes > 0 // system memory size throws up negative values from time to time, not sure why
                && memoryInMegabytes < LowQualityMemoryThreshold 
                && (Screen.width < LowQualityThresholdPixels && Screen.height < LowQualityThresholdPixels);
        }

        /// <summary>
        /// Have to set these so that the loading screen can be landscape while the rest of the app can be portrait
        /// </summary>
        private void SetUpScreenOrientation()
        {
            // don't automatically set up the screen orientation, but allow it to be set but the following rotational values
            Screen.autorotateToLandscapeRight = true;
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;

            // let the screen autorotate between the allowed orientations
            Screen.orientation = ScreenOrientation.AutoRotation;
        }

        #endregion
        protected override void OnNewPlayerPrefs()
        {
            base.OnNewPlayerPrefs();

            // for new user, create a default setting
            CasinoApp.instance.features.Request<PlayerPreferencesFeature>(OnPlayerPreferencesLoaded, OnPlayerPreferencesFailed);
        }

        private void OnPlayerPreferencesLoaded(PlayerPreferencesFeature playerPrefsFeature)
        {
            playerPrefsFeature.CreateDefaultSettings();
        }

        private void OnPlayerPreferencesFailed()
        {
            Singleton<Log>.instance.Warning("Unable to create default settings for player.");
        }

        #region Session starting methods

        private void EstablishUserSession(Wellezo.Casino.Unity.Config.PreAuthAppConfig preAuthFeature)
        {
            // attempt to obtain Classic credentials, using the results to continue the user flow.
            CasinoApp.instance.features.Request<ClassicXPromoFeature>(TryEstablishUserSessionViaClassicXPromo, EstablishUserSessionNormally);
        }

        private void TryEstablishUserSessionViaClassicXPromo(ClassicXPromoFeature xpromoFeature)
        {
            // Either
            // We are restoring the last session
            // We are performing either a Facebook or Guest user flow, in which case that'll happen inside of TryRestoreUserSession()
            // Or we are performing Classic user flow, in which case we need to use the Credentials we've consumed and use them to establish our user  
            AuthFlowTracker.AuthFlowSource authFlowSource = AuthFlowTracker.AuthFlowSource.Cold;
            bool didSetupEstablishedUserTypeInstance = CasinoApp.instance.SetupEstablishedUserTypeInstance();
            if (didSetupEstablishedUserTypeInstance)
            {
                TryRestoreUserSession(authFlowSource);
                return;
            }

            ClassicXPromoFeature.ICredentials credentials = xpromoFeature.ConsumeClassicLoginCredentials();
            if (credentials == null)
            {
                TryRestoreUserSession(authFlowSource);
                return;
            }

            // Preserve these credentials and get them out of PlayerPrefs as early as possible to eliminate further risk by outright stealing them.
            if (credentials.Cache())
            {
                SetupUserInstance(credentials.sn);
                CrashReporter.instance.LeaveBreadcrumb("Cached classic login credentials.");

                authFlowSource = AuthFlowTracker.AuthFlowSource.ClassicXPromo;
            }
            else
            {
                Singleton<Log>.instance.Error("class=PokerBootstrap method=OnPreAuthConfigLoaded msg=\"Could not cache classic login credentials\"");
            }

            TryRestoreUserSession(authFlowSource);
        }

        private void EstablishUserSessionNormally()
        {
            TryRestoreUserSession(AuthFlowTracker.AuthFlowSource.Cold);
        }

        private void TryRestoreUserSession(AuthFlowTracker.AuthFlowSource authFlowSource)
        {
            Singleton<Log>.instance.Channel(Channel, "OnPreAuthConfigLoadedContinue called");

            using (AutoMarker.AutoMark("OnPreAuthConfigLoaded"))
            {
                // we're restoring the last session
                bool didSetupUserTypeInstance = CasinoApp.instance.SetupEstablishedUserTypeInstance();
                if (didSetupUserTypeInstance && Singleton<PokerRouter>.instance.RestoreUserSession(authFlowSource))
                {
                    Singleton<Log>.instance.Channel(Channel, "OnPreAuthConfigLoadedContinue called, restoring last user session");
                }
                else
                {
                    Singleton<Log>.instance.Channel(Channel, "OnPreAuthConfigLoadedContinue called, routing to appropriate screen");
                    Singleton<PokerRouter>.instance.GoToAppropriateScreen();
                }
            }
        }

        private void SetupUserInstance(SNID snid)
        {
            switch (snid)
            {
            case SNID.Facebook:
                CasinoApp.instance.SetupUserInstance<FacebookUser>();
                break;
            case SNID.SecureGuest:
                CasinoApp.instance.SetupUserInstance<SecureGuestUser>();
                break;
            case SNID.Guest:
                CasinoApp.instance.SetupUserInstance<GuestUser>();
                break;
            default:
                Singleton<Log>.instance.Error("class=PokerBootstrap method=SetupUser msg=\"Invalid social network, will skip auto login flow and log user in manually\" sn=\"{0}\"", snid);
                break;
            }
        }
        #endregion
    }
}
