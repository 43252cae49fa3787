/*
 * Sets up the Wellezo SDK constants, networking and Facebook app id tracking when this singleton
 * wakes. Awake runs three steps in order. It fills WellezoConstants from levers and device info,
 * configures CasinoWebService, and then subscribes to FacebookAppIdFeature. Because the feature
 * step runs last, a loaded feature replaces the lever AppId with its gameId and replaces
 * FBSettings.AppId with its appId. Later AppIdChanged events update the same two constants again.
 */
using UnityEngine;

using Wellezo.Casino.Utility.DeviceInformation;

using Wellezo.Casino.FacebookAppId;

using Wellezo.Zdk;

namespace Wellezo.Casino.Unity.Zdk
{
    /// <summary>
    /// The session manager and the web request manager are added to the same GameObject whenever
    /// this component is.
    /// </summary>
    [RequireComponent(typeof(CasinoUsersessionManager))]
    [RequireComponent(typeof(Wellezo.Zdk.WebRequestManager))]
    public class CasinoZDKComponent : BehaviorSingleton< CasinoZDKComponent > 
    {
        private const string Channel = "CasinoZDKComponent";

        public void Awake()
        {
            LogChannel( Channel, "FLOW: CasinoZDKComponent: Awake" );
            
            // Constants are set first so that AppId has a value even when the app id feature is
            // missing. UpdateAppId then overwrites it if the feature is loaded.
            InitializeConstants ();
            
            ConfigNetwork();
            
            InitializeZdkComponents ();
        }

        private void LogChannel( string channel, string msg ) 
        {
            UnityEngine.Debug.Log( string.Format( "{0}: {1}", channel, msg ) );
        }

        private void LogError( string msg ) 
        {
            UnityEngine.Debug.LogError( string.Format( "{0}: {1}", Channel, msg ) );
        }

        private void ConfigNetwork()
        {
            Wellezo.Casino.Unity.Zdk.CasinoWebService.ConfigureNetworking();
       }

        private void InitializeZdkComponents()
        {
            LogChannel( Channel, "FLOW: CasinoZDKComponent: InitializeZdkComponents" );

            FacebookAppIdFeature facebookAppIdFeature = CasinoApp.instance.features.GetCached<FacebookAppIdFeature>();
            if (facebookAppIdFeature != null)
            {
                facebookAppIdFeature.AppIdChanged += UpdateAppId;
                // Called once right away with the current value, so the constants are correct
                // before any change event fires.
                UpdateAppId( facebookAppIdFeature.appId );
            }
            else
            {
                LogChannel( Channel, "FLOW: CasinoZDKComponent: FacebookAppIdFeature=null. Failed to initialize appId" );
            }
        }

        private void UpdateAppId( string newAppId )
        {
            LogChannel( Channel, string.Format( "FLOW: CasinoZDKComponent: UpdateAppId newAppId={0}", newAppId ) );

            FacebookAppIdFeature facebookAppIdFeature = CasinoApp.instance.features.GetCached<FacebookAppIdFeature>();
            if ( facebookAppIdFeature == null )
            {
                LogChannel( Channel, string.Format( "FLOW: CasinoZDKComponent: FacebookAppIdFeature is not loaded. Using default AppId={0}.", WellezoConstants.AppId ) );
                return;
            }

            // A change event whose value differs from the cached feature is ignored, and the
            // constants keep their previous values.
            if ( facebookAppIdFeature.appId != newAppId )
            {
                // if these don't match something is much worse.
                LogError( string.Format( "FLOW: CasinoZDKComponent: Mismatch between newAppId={0} and FacebookAppIdFeature appId={1}! Ignoring.", newAppId, facebookAppIdFeature.appId ) );
                return;
            }
            
            // appId matches cached, OK to update ZDK.
            WellezoConstants.FacebookAppId = newAppId;

            // Note: always use the gameId here.
            WellezoConstants.AppId = facebookAppIdFeature.gameId;
        }

        private void InitializeConstants()
        {
            LogChannel( Channel, "FLOW: CasinoZDKComponent: InitializeConstants" );

            // A missing or empty lever is logged but still assigned to AppId below, so AppId can
            // be null or empty until UpdateAppId runs.
            string appId = CasinoApp.instance.levers.Get( "AppId", (string)null );
            if (string.IsNullOrEmpty(appId))
            {
                LogError( string.Format( "CasinoZDKComponent.InitializeConstants, Lever for PokerApp.AppIdKey='{0}' was null or empty", "AppId" ));
            }
            else
            {
                LogChannel( Channel, string.Format( "CasinoZDKComponent.InitializeConstants, Lever for PokerApp.AppIdKey={0}", "AppId" ));
            }

            // 0 serves both as the default and as the "not set" marker. A lever that really is 0
            // is reported as missing, and it is still stored.
            int defaultGameSku = 0;
            int gameSku = CasinoApp.instance.levers.Get( "GameSku", defaultGameSku);

            if( gameSku == defaultGameSku )
            {
                LogError( string.Format( "CasinoZDKComponent.InitializeConstants, Lever for PokerApp.GameSkuKey='{0}' was not set", "GameSku" ));
            }

            WellezoConstants.AppId = appId;

            DeviceBase deviceInfo = DeviceInfo.currentDevice;
            WellezoConstants.BundleId         = deviceInfo.bundleId;
            WellezoConstants.GameSkuId        = gameSku;
            WellezoConstants.GameSkuVersion   = deviceInfo.appVersion.ToString();
            WellezoConstants.LocaleCode       = deviceInfo.deviceLocale;
            WellezoConstants.macAddress       = deviceInfo.macAddress;

            // This is a starting value only; UpdateAppId replaces it with the feature's appId when
            // the feature is available.
            WellezoConstants.FacebookAppId = FBSettings.AppId;

            WellezoConstants.MecoClientReceiptKey = CasinoApp.instance.levers.Get<string>("feature.UnifiedClient.MecoReceiptKey", null);

            // iPad is mapped explicitly. Every other platform id is cast by its numeric value, so
            // the two enums must use matching numbers for the result to mean the same platform.
            if (deviceInfo.platformId == DeviceBase.PlatformId.Ipad)
            {
                WellezoConstants.ClientId = ZDKClientID.iPad;
            }
            else
            {
                WellezoConstants.ClientId = (ZDKClientID)(deviceInfo.platformId);
            }

            LogChannel( Channel, string.Format( "appId={0} gameSku={1} gameSkuVersion={2} localeCode={3} FacebookAppId={4} ClientId={5}", 
                                                WellezoConstants.AppId, WellezoConstants.GameSkuId, WellezoConstants.GameSkuVersion, 
                                                WellezoConstants.LocaleCode, WellezoConstants.FacebookAppId, WellezoConstants.ClientId ) );
        }
    }
}
