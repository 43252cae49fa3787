/*
 * Models the current player's login session and leaves the sign-in work to derived classes. The
 * constructor bumps two session counters kept in LocalStorage, then creates the UserData subclass
 * whose UserDataAttribute app name matches CasinoApp.instance.name. Derived classes implement
 * LogIn and report progress through the protected Notify methods, which leave crash-reporter
 * breadcrumbs and raise the matching events. NotifyLoginCompleted sets the flag that IsLoggedIn
 * reads, and a failed login with a negative code or any logout clears saved credentials through
 * the subclass hook. StartPerfTimer and EndPerfTimer keep named markers in a dictionary and report
 * each elapsed time as a tracking counter.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.Config;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Casino.Performance;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Casino.Auth
{
    public abstract class User : System.IDisposable
    {
        #region Login Request/Status
        /// <summary>
        /// Only the constructor sets this in this class, to false; anything else that changes it is
        /// in derived classes.
        /// </summary>
        protected bool loginRequestInFlight {get; set;}
        #endregion

        // custom events
        public event LoginStartedHandler loginStarted;
        public event EndpointCallStarted endPointCallStarted;
        public event LoginCompletedHandler loginCompleted;
        public event LoginFailedHandler loginFailed;
        public event LogoutHandler logout;
        public event LoginCancelledHandler loginCancelled;

        /// <summary>
        /// Built as "snid:uid" only when userData, its snid and its uid exist and the uid's inner
        /// string is non-empty; otherwise null, which also makes IsLoggedIn return false.
        /// </summary>
        public string zid
        {
            get
            {
                if(userData != null && userData.snid != null && userData.uid != null && !String.IsNullOrEmpty(userData.uid.uid))
                {
                    return String.Format("{0}:{1}", userData.snid, userData.uid);
                }

                return null;
            }
        }

        public string uid
        {
            get
            {
                // Returns the inner uid string, or null when userData or its uid is missing.
                return userData != null && userData.uid != null ? userData.uid.uid : null;
            }
        }

        /// <summary>
        /// Counts every User construction across runs, stored under "sessionCount"; it stays 0 when
        /// LocalStorage.instance is null.
        /// </summary>
        public long sessionCount {get; private set;}

        /// <summary>
        /// Counts constructions since the app version last changed; see UpdateVersionSessionCount.
        /// </summary>
        public long versionSessionCount {get; private set;}

        private const string ValidStoredCredentialsKey = "areStoredCredentialsValid";
        private const string LastVersionKey = "lastVersion";
        private const string VersionSessionCountKey = "versionSessionCount";

        private readonly string NotifyLoginCompletedKey = "NotifyLoginCompleted";

        public uint maxLevel
        {

            get
            {
                // Read from the levers on every access and defaults to 0 when the lever is unset.
                return (uint)CasinoApp.instance.levers.Get("feature.UnifiedClient.UserMaxLevel", 0L);
            }
        }

        public UserData userData;
        public AuthCredential signedRequest;
        public AuthCredential accessToken;
        public AuthCredential dapiExpiry;
        public AuthCredential dapiSession;

        /// <summary>
        /// Set to true only by NotifyLoginCompleted; IsLoggedIn also requires a non-null zid.
        /// </summary>
        private bool internalIsLoggedIn;

        /// <summary>
        /// Holds at most one running marker per name; StartPerfTimer replaces an existing one and
        /// EndPerfTimer removes it.
        /// </summary>
        private Dictionary<string, ManualMarker> perfMarkers = new Dictionary<string, ManualMarker>();

        public User()
        {
            if(LocalStorage.instance != null)
            {
                sessionCount = LocalStorage.instance.GetLong("sessionCount", 0);
                // On a first run the stored value is 0, so 1 is written back.
                sessionCount += 1;
                LocalStorage.instance.SetLong("sessionCount", sessionCount);
            }

            UpdateVersionSessionCount();

            internalIsLoggedIn = false;
            loginRequestInFlight = false;

            InstantiateUserData();
        }

        /// <summary>
        /// Disposes userData and nulls it before the subclass hook runs, so Dispose(bool) always
        /// sees userData as null.
        /// </summary>
        public void Dispose()
        {
            if(userData != null)
            {
                userData.Dispose();
                userData = null;
            }

            Dispose(true);
        }

        protected abstract void Dispose(bool isDisposing);

        /// <summary>
        /// The version is compared as an exact float. Example: stored version 1.2 with count 5 and
        /// the app now at 1.3, so the version is rewritten, the count resets to 0 and 1 is stored.
        /// With an unchanged version the count becomes 6. Save also persists the sessionCount
        /// written just before.
        /// </summary>
        private void UpdateVersionSessionCount()
        {
            if(LocalStorage.instance != null)
            {
                versionSessionCount = LocalStorage.instance.GetLong(VersionSessionCountKey, 0);

                float savedVersion = LocalStorage.instance.GetFloat(LastVersionKey, 0);
                if(savedVersion != DeviceInfo.currentDevice.appVersion)
                {
                    LocalStorage.instance.SetFloat(LastVersionKey, DeviceInfo.currentDevice.appVersion);
                    versionSessionCount = 0;
                }

                versionSessionCount += 1;
                LocalStorage.instance.SetLong(VersionSessionCountKey, versionSessionCount);
                LocalStorage.instance.Save();
            }
        }

        public enum LogoutReason
        {
            Error,
            UserRequested,
            Upgrade,
            PermissionRefreshFlow
        }

        public abstract void LogIn();
        protected virtual void LogOutSocialNetwork()
        {
        }

        /// <summary>
        /// UnsetEstablishedUserType sets CasinoApp.user to null, and that setter disposes the old
        /// user. If this object is the app's current user, any code that runs after this call in an
        /// override uses a disposed instance.
        /// </summary>
        public virtual void LogOut(LogoutReason reason)
        {
            Singleton<CrashReporter>.instance.LeaveBreadcrumb("Logout");

            LogoutRequest logoutRequest = new LogoutRequest();
            logoutRequest.Send();

            CasinoApp.instance.UnsetEstablishedUserType();
        }

        public abstract UserEconomy GetUserEconomy();

        public bool IsLoggedIn()
        {
            return zid != null && internalIsLoggedIn;
        }

        /// <summary>
        /// Gets the type of the user.
        /// </summary>
        /// <returns>The user type.</returns>
        public abstract string GetUserTypeForZTrack();

        protected void NotifyLoginStarted()
        {
            Singleton<CrashReporter>.instance.LeaveBreadcrumb("Login started");

            if(loginStarted != null)
            {
                loginStarted(this);
            }
        }

        protected void NotifyEndpointCallStarted()
        {
            Singleton<CrashReporter>.instance.LeaveBreadcrumb("Login endpoint call started");

            if( endPointCallStarted != null )
            {
                endPointCallStarted(this);
            }
        }

        /// <summary>
        /// The flag is set before handlers run, so they already see IsLoggedIn as true. The perf
        /// marker measures how long all loginCompleted handlers take together and is reported as a
        /// "login_loading" counter.
        /// </summary>
        protected void NotifyLoginCompleted()
        {
            internalIsLoggedIn = true;

            StartPerfTimer(NotifyLoginCompletedKey);

            Singleton<CrashReporter>.instance.LeaveBreadcrumb("Login complete");

            if(loginCompleted != null)
            {
                loginCompleted(this);
            }

            EndPerfTimer(NotifyLoginCompletedKey);
        }

        protected void NotifyLoginFailed(int errorCode, CheckableDictionary result)
        {
            Singleton<CrashReporter>.instance.LeaveBreadcrumb("Login failed");

            // Only negative error codes discard stored credentials, and this happens before
            // handlers run; zero or positive codes keep them so they can be restored.
            if(errorCode < 0)
            {
                ClearSavedCredentials();
            }

            if(loginFailed != null)
            {
                loginFailed(this, errorCode, result);
            }
        }

        protected void NotifyLogout(LogoutReason reason)
        {
            Singleton<CrashReporter>.instance.LeaveBreadcrumb("Logout started");
            // Credentials are cleared for every reason. The social network sign-out below depends
            // on the reason.
            ClearSavedCredentials();

            //only invalidate FB for user requests and permission refresh.  No need for upgrades or errors.
            if (reason == LogoutReason.UserRequested || reason == LogoutReason.PermissionRefreshFlow)
            {
                LogOutSocialNetwork();
            }

            if(logout != null)
            {
                logout(this, reason);
            }
        }

        public abstract bool CanRestore();
        protected abstract void ClearSavedCredentials();

        protected void NotifyLoginCancelled()
        {
            Singleton<CrashReporter>.instance.LeaveBreadcrumb("Login Cancelled");

            if (loginCancelled != null)
            {
                loginCancelled(this);
            }
        }

        /// <summary>
        /// Any existing userData is disposed first. Types are scanned in the order reflection
        /// returns them, and the first one whose attribute appName equals the app name is created.
        /// The appName in every attribute must be non-null, because Equals is called on it. If
        /// nothing matches, userData stays null, so zid and uid are null.
        /// </summary>
        protected void InstantiateUserData()
        {
            if(userData != null)
            {
                userData.Dispose();
                userData = null;
            }
        
            IEnumerable<Type> allTypes = Reflection.GetTypesWithAttribute<UserDataAttribute>(Reflection.GetExecutingAssembly());
            string appName = CasinoApp.instance.name;

            foreach(Type type in allTypes)
            {
                UserDataAttribute foo = Reflection.GetTypeAttribute<UserDataAttribute>(type);
                if(foo.appName.Equals(appName))
                {
                    userData = Activator.CreateInstance(type) as UserData;
                    break;
                }
            }

            if(userData == null)
            {
                Log.instance.Error("User.InstantiateUserData encountered null userData instance, could not instantiate instance of type={0}", typeof(UserData));
            }
        }

        protected void StartPerfTimer(string markerName)
        {
            if(string.IsNullOrEmpty(markerName))
            {
                Log.instance.Error("User.StartPerfTimer called with invalid markerName parameter");
                return;
            }
            
            // Restarting a name ends the running marker first, and that marker is reported before
            // its replacement starts.
            EndPerfTimer(markerName);

            ManualMarker manualMarker = new ManualMarker(markerName, Marker.Lifetime.Global);
            perfMarkers[markerName] = manualMarker;
            manualMarker.StartTimer();
        }
        
        protected void EndPerfTimer(string markerName)
        {
            if(string.IsNullOrEmpty(markerName))
            {
                Log.instance.Error("User.EndPerfTimer called with invalid markerName parameter");
                return;
            }
            
            // Unknown names are a no-op, so calling this twice for one start reports only once.
            if(perfMarkers.ContainsKey(markerName))
            {
                ManualMarker manualMarker = perfMarkers[markerName];
                manualMarker.StopTimer();
                manualMarker.Dispose();
                
                LogScreenLoad(markerName, manualMarker);

                perfMarkers.Remove(markerName);
            }
        }
        
        /// <summary>
        /// The elapsed time goes into the secondary id as a string, and the marker name becomes the
        /// screen name. When no current device is available, the call goes through the failure path
        /// with null device fields and does not append a counter.
        /// </summary>
        private void LogScreenLoad(string markerName, ManualMarker manualMarker)
        {
            bool failed = false;
            
            string gameID = "performance";
            string secondaryId = manualMarker.elapsedTime.ToString();
            string action = "login_loading";
            string device = null;
            string deviceVersion = null;
            string screenName = markerName;
            string tag = null;
            
            if(DeviceInfo.currentDevice == null)
            {
                failed = true;
            }
            else
            {
                device = DeviceInfo.currentDevice.deviceModel;
                deviceVersion = DeviceInfo.currentDevice.appVersion.ToString();
            }
            
            if(failed)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(gameID, secondaryId, action, device, deviceVersion, screenName, tag);
            }
            else
            {
                Singleton<ZTrackPhpWrapper>.instance.AppendCounter(gameID, secondaryId, action, device, deviceVersion, screenName);
            }
        }
    }
}
