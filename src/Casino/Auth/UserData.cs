/*
 * Holds a player's identifiers and profile fields and reports each field change through a typed
 * event. Every profile setter captures the previous value, stores the new one and raises the event
 * with the matching JSON key as the property name. The three picture setters first ask
 * AssetManager whether the value is loadable, and reject it if not. Derived classes fill the
 * object from guest or Facebook dictionaries, answer typed property lookups and use the protected
 * OnPlayer helpers to report changes to their own fields. The anonymous id is static, so it is
 * shared by every instance.
 */
using System;
using System.Text;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.Assets;

namespace Wellezo.Casino.Auth
{
    public abstract class UserData : System.IDisposable
    {
        #region hard coded json keys
        /// <summary>
        /// These keys also serve as the propertyName passed to the change events.
        /// </summary>
        public const string SnidKey = "snid";
        public const string UidKey = "uid";
        public const string ZidKey = "zid"; 
        public const string FirstNameKey = "first_name";
        public const string LastNameKey = "last_name";
        public const string NameKey = "name";
        public const string SexKey = "sex";
        public const string isAppUserKey = "is_app_user";
        public const string picSquareKey = "pic_square";
        public const string picBigKey = "pic_big";
        public const string pictureKey = "picture";
        public const string createdKey = "created";
        #endregion

        // custom events
        public event PlayerStringInfoChangedHandler StringInfoChanged;
        /// <summary>
        /// Together with StringInfoChanged above, each event carries the sender, a key, and the old
        /// and new values. Setters raise them even when the value does not change.
        /// </summary>
        public event PlayerBoolInfoChangedHandler BoolInfoChanged;
        public event PlayerIntInfoChangedHandler IntInfoChanged;
        public event PlayerUnsignedIntInfoChangedHandler UnsignedIntInfoChanged;
        public event PlayerLongInfoChangedHandler LongInfoChanged;
        public event PlayerUnsignedLongInfoChangedHandler UnsignedLongInfoChanged;
        public event PlayerFloatInfoChangedHandler FloatInfoChanged;
        public event PlayerDoubleInfoChangedHandler DoubleInfoChanged;

        public Snid snid {get; set;}

        public Uid uid {get; set;}
        public ZLiveId zLiveId {get; set;}

        /// <summary>
        /// Static, so it outlives any single UserData and is not touched by Dispose.
        /// </summary>
        private static ZLiveId internalAnonymousId = null;
        public static ZLiveId anonymousId
        {
            get {
                return internalAnonymousId; 
            }
            // AnonymousIdChanged is raised on every assignment, including null or the same id.
            set {
                internalAnonymousId = value;
                if (AnonymousIdChanged != null)
                {
                    AnonymousIdChanged(internalAnonymousId);
                }
            }
        }

        private string internalFirstName;
        public string firstName 
        { 
            get {
                return internalFirstName;
            } 
            
            set {
                string prev = internalFirstName;
                internalFirstName = value;
                OnPlayerStringInfoChanged(FirstNameKey, prev, internalFirstName);
            } 
        }

        private string internalLastName;
        public string lastName 
        { 
            get {
                return internalLastName;
            } 
            
            set {
                string prev = internalLastName;
                internalLastName = value;
                OnPlayerStringInfoChanged(LastNameKey, prev, internalLastName);
            }
        }

        /// <summary>
        /// Recomputed on each read and never null. For example, "Ann" and "Lee" give "Ann Lee",
        /// only "Lee" gives "Lee", and no names give "".
        /// </summary>
        public string fullName {
            get {
                StringBuilder builder = new StringBuilder();
                bool hasFirst = !String.IsNullOrEmpty(firstName);
                bool hasLast  = !String.IsNullOrEmpty(lastName);

                if(hasFirst) {
                    builder.Append(firstName);
                }
                if(hasFirst && hasLast) {
                    builder.Append(" ");
                }
                if(hasLast) {
                    builder.Append(lastName);
                }

                return builder.ToString();
            }
        }

        private string internalSex = null;
        public string sex 
        { 
            get {
                return internalSex;
            } 
            
            set {
                string prev = internalSex;
                internalSex = value;
                OnPlayerStringInfoChanged(SexKey, prev, internalSex);
            }
        }

        private bool internalIsInstall = false;
        public bool isInstall
        {
            get {
                return internalIsInstall;
            } 

            set {
                bool prev = internalIsInstall;
                internalIsInstall = value;
                // Reported under createdKey rather than a key of its own name.
                OnPlayerBoolInfoChanged(createdKey, prev, internalIsInstall);
            }
        }

        private bool internalIsAppUser = false;
        public bool isAppUser
        {
            get {
                return internalIsAppUser;
            }  
            
            set {
                bool prev = internalIsAppUser;
                internalIsAppUser = value;
                OnPlayerBoolInfoChanged(isAppUserKey, prev, internalIsAppUser);
            }
        }

        private string internalPicSquare = null;
        public string picSquare
        {
            get {
                return internalPicSquare;
            }
            
            set {
                // A value AssetManager reports as not loadable is logged and dropped. The old
                // picture stays and no event is raised. picBig and picture below follow the same
                // rule.
                if(AssetManager.instance.AssetIsLoadable(value)) {
                    string prev = internalPicSquare;
                    internalPicSquare = value;
                    OnPlayerStringInfoChanged(picSquareKey, prev, internalPicSquare);
                } else {
                    Log.instance.Error("Attempting to set picSquare in UserData to non-loadable asset=" + value);
                }
            }
        }

        private string internalPicBig = null;
        public string picBig
        {
            get {
                return internalPicBig;
            }

            set {
                if(AssetManager.instance.AssetIsLoadable(value)) {
                    string prev = internalPicBig;
                    internalPicBig = value;
                    OnPlayerStringInfoChanged(picBigKey, prev, internalPicBig);
                } else {
                    Log.instance.Error("Attempting to set picBig in UserData to non-loadable asset=" + value);
                }
            }
        }

        private string internalPicture = null;
        public string picture
        {
            get {
                return internalPicture;
            }
            
            set {
                if(AssetManager.instance.AssetIsLoadable(value)) {
                    string prev = internalPicture;
                    internalPicture = value;
                    OnPlayerStringInfoChanged(pictureKey, prev, internalPicture);
                } else {
                    Log.instance.Error("Attempting to set picture in UserData to non-loadable asset=" + value);
                }
            }
        }

        /// <summary>
        /// Derived classes populate the identifiers and profile fields from a guest or Facebook
        /// login payload.
        /// </summary>
        public abstract void InitFromGuestDictionary(CheckableDictionary dataSet);
        public abstract void InitFBUserFromDictionary(CheckableDictionary dataSet);

        /// <summary>
        /// These helpers let derived classes raise the events for fields they own. When there are
        /// no subscribers, nothing happens.
        /// </summary>
        protected void OnPlayerStringInfoChanged(string propertyName, string oldValue, string newValue) {
            if(StringInfoChanged != null) {
                StringInfoChanged(this, propertyName, oldValue, newValue);
            }
        }

        protected void OnPlayerBoolInfoChanged(string propertyName, bool oldValue, bool newValue) {
            if(BoolInfoChanged != null) {
                BoolInfoChanged(this, propertyName, oldValue, newValue);
            }
        }

        protected void OnPlayerIntInfoChanged(string propertyName, int oldValue, int newValue) {
            if(IntInfoChanged != null) {
                IntInfoChanged(this, propertyName, oldValue, newValue);
            }
        }

        protected void OnPlayerUnsignedIntInfoChanged(string propertyName, uint oldValue, uint newValue) {
            if(UnsignedIntInfoChanged != null) {
                UnsignedIntInfoChanged(this, propertyName, oldValue, newValue);
            }
        }

        protected void OnPlayerLongInfoChanged(string propertyName, long oldValue, long newValue) {
            if(LongInfoChanged != null) {
                LongInfoChanged(this, propertyName, oldValue, newValue);
            }
        }

        protected void OnPlayerUnsignedLongInfoChanged(string propertyName, ulong oldValue, ulong newValue) {
            if(UnsignedLongInfoChanged != null) {
                UnsignedLongInfoChanged(this, propertyName, oldValue, newValue);
            }
        }

        protected void OnPlayerFloatInfoChanged(string propertyName, float oldValue, float newValue) {
            if(FloatInfoChanged != null) {
                FloatInfoChanged(this, propertyName, oldValue, newValue);
            }
        }

        protected void OnPlayerDoubleInfoChanged(string propertyName, double oldValue, double newValue) {
            if(DoubleInfoChanged != null) {
                DoubleInfoChanged(this, propertyName, oldValue, newValue);
            }
        }

        /// <summary>
        /// Typed lookups by property name, implemented by derived classes for whatever fields they
        /// store.
        /// </summary>
        public abstract int GetIntProperty(string propertyName);
        public abstract uint GetUnsignedIntProperty(string propertyName);
        public abstract long GetLongProperty(string propertyName);
        public abstract ulong GetUnsignedLongProperty(string propertyName);
        public abstract bool GetBoolProperty(string propertyName);
        public abstract string GetStringProperty(string propertyName);
        public abstract float GetFloatProperty(string propertyName);
        public abstract double GetDoubleProperty(string propertyName);

        /// <summary>
        /// A static event, so subscribers hear about changes made through any instance.
        /// </summary>
        public static event Action<ZLiveId> AnonymousIdChanged;

        /// <summary>
        /// Only forwards to the subclass hook. Event subscriptions and the static anonymous id are
        /// left as they are.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected abstract void Dispose(bool isDiposing);
    }
}
