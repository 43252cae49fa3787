/*
 * Process-wide application object, created lazily from the class named in AppConfig. It owns the
 * levers, experiments, feature registry and crash reporter factory. It also owns the current User:
 * replacing it raises userChanged and then disposes the old instance. SetupUserInstance stores the
 * user type's name so SetupEstablishedUserTypeInstance can rebuild that type later, and
 * UnsetEstablishedUserType clears both the stored name and the user.
 */
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino
{
    public class CasinoApp
    {
        public delegate void UserChangedHandler(User oldUser, User newUser);
        public event UserChangedHandler userChanged;

        private static CasinoApp internalInstance;

        /// <summary>
        /// The default name "Casino" matches the default fallback app list set in
        /// SetupDefaultLevers.
        /// </summary>
        public CasinoApp() : this("Casino")
        {
        }

        public CasinoApp(string name)
        {
            this.name = name;
            this.levers = new Configuration();
            this.experiments = new Experiments();
            this.features = new CasinoFeatureRegistry();
            this.crashReporterFactory = new CrashReporterFactory();
            // Init is virtual and runs inside the base constructor, so derived overrides of Init
            // and SetupDefaultLevers run before the derived constructor body.
            Init();
        }

        public static bool IsInstanceValid()
        {
            return !(internalInstance == null);
        }

        /// <summary>
        /// The first access creates the app by reflection from the configured class name, which
        /// Type.GetType must be able to resolve. internalInstance is assigned only after
        /// construction returns, so code running inside the constructor must not read
        /// CasinoApp.instance, or a second app would be created. If creation fails, the error is
        /// logged, null is returned and the next access tries again.
        /// </summary>
        public static CasinoApp instance
        {
            get
            {
                if(internalInstance == null)
                {
                    System.Type appType = System.Type.GetType(AppConfig.instance.appClass);
                    internalInstance = System.Activator.CreateInstance(appType) as CasinoApp;
                    if(internalInstance == null)
                    {
                        Log.instance.Error("CasinoApp.instance could not create instance of type={0}", AppConfig.instance.appClass);
                    }
                }

                return internalInstance;
            }
        }

        public string name
        {
            get;
            private set;
        }

        public Configuration levers
        {
            get;
            private set;
        }

        public Experiments experiments
        {
            get;
            private set;
        }

        public CasinoFeatureRegistry features
        {
            get;
            private set;
        }

        public CrashReporterFactory crashReporterFactory
        {
            get;
            private set;
        }

        private User internalUser;
        public User user
        {
            get
            {
                return internalUser;
            }

            // Assigning the same instance does nothing. Otherwise handlers receive both users
            // before the old one is disposed, so they can still read from it.
            private set
            {
                User oldUser = internalUser;
                internalUser = value;

                if(oldUser == internalUser)
                {
                    return;
                }

                if(userChanged != null)
                {
                    userChanged(oldUser, internalUser);
                }

                if(oldUser != null)
                {
                    oldUser.Dispose();
                    oldUser = null;
                }
            }
        }

        public void SetupUserInstance<T>() where T : User
        {
            user = System.Activator.CreateInstance<T>() as User;
            Singleton<CrashReporter>.instance.LeaveBreadcrumb(UserCreatedBreadCrumb);

            // The assembly-qualified name is stored so that Type.GetType can resolve the type
            // again in a later session.
            LocalStorage.instance.SetString(EstablishedUserTypeKey, typeof(T).AssemblyQualifiedName);
        }

        /// <summary>
        /// Sets the user to the user type through the stored user type or the current existing user instance.
        /// </summary>
        /// <returns><c>true</c>, if user typed instance was setuped, <c>false</c> otherwise.</returns>
        public bool SetupEstablishedUserTypeInstance()
        {
            // With a current user, a new instance of the same type replaces it and the old one is
            // disposed. Without one, the stored name is used, and the method returns false when it
            // is missing or cannot be resolved. The stored key is not rewritten here.
            System.Type userType = null;
            if(user == null)
            {
                string storedUserType = LocalStorage.instance.GetString(EstablishedUserTypeKey);
                if(string.IsNullOrEmpty(storedUserType))
                {
                    return false;
                }

                userType = System.Type.GetType(storedUserType);
                if(userType == null)
                {
                    return false;
                }
            }
            else
            {
                userType = user.GetType();
            }

            user = System.Activator.CreateInstance(userType) as User;
            Singleton<CrashReporter>.instance.LeaveBreadcrumb(UserCreatedBreadCrumb);

            return true;
        }

        /// <summary>
        /// Setting user to null raises userChanged with a null new user and disposes the old one.
        /// </summary>
        public void UnsetEstablishedUserType()
        {
            LocalStorage.instance.DeleteKey(EstablishedUserTypeKey);
            if(user != null)
            {
                user = null;
            }
        }

        protected virtual void Init()
        {
            SetupDefaultLevers();
            // Keys present now become persistent, both the defaults above and the AppConfig
            // feature levers. ClearNonPersistentLevers later keeps these keys.
            levers.SnapshotKeys();
        }

        public virtual void SetupDefaultLevers()
        {
            // Experiments.Get tries these app names in order when it builds experiment keys.
            levers.Set(FallbackAppsKey, new string[] { "Casino" });
        }

        private const string EstablishedUserTypeKey = "lastLoggedInAs";

        private const string ScreenIndependentPrefabsKey = "feature.UnifiedClient.PrefabsToLoad";

        public const string FallbackAppsKey = "client.fallbackApps";

        public const string UserCreatedBreadCrumb = "User Set";
    }
}
