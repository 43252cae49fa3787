/*
 * Playmaker action that reads the value stored under a key in the LocalStorage singleton into an
 * int, float, bool or string variable and finishes in the same frame. The type of storeResult
 * selects one of four getters, and isUserSpecific switches each between the per-user call and the
 * shared call. Each getter passes the unboxed defaultValue as the fallback for a missing key.
 */
using HutongGames.PlayMaker;

namespace Wellezo.Casino.Unity.Playmaker
{
    [ActionCategory("Local Storage")]
    public class LocalStorageGet : FsmStateAction
    {
        [Tooltip("Key to use for value retrieval")]
        public FsmString storageKey;

        [Tooltip("Is the variable user specific?")]
        public bool isUserSpecific;

        [ActionSection("Default Value")]
        [Tooltip("Default value if the variable isn't there")]
        public FsmVar defaultValue;

        [ActionSection("Store Result")]
        [Tooltip("Store the result of the method call.")]
        [UIHint(UIHint.Variable)]
        public FsmVar storeResult;

        public override void OnEnter()
        {
            // Any other variable type skips every getter, leaving the variable unchanged before
            // Finish.
            var valueType = storeResult.RealType;
            if (valueType == typeof(int))
            {
                GetIntValue();
            }
            else if (valueType == typeof(float))
            {
                GetFloatValue();
            }
            else if (valueType == typeof(bool))
            {
                GetBooleanValue();
            }
            else if (valueType == typeof(string))
            {
                GetStringValue();
            }

            Finish();
        }

        private void GetIntValue()
        {
            // The cast unboxes the default directly, so defaultValue must hold exactly the same
            // type as storeResult; an int default for a float variable throws InvalidCastException
            // here.
            int defaultValueToGet = (int)defaultValue.GetValue();
            int retVal;
            // The float, bool and string getters repeat this same split between the per-user and
            // shared calls.
            if (isUserSpecific)
            {
                retVal = Wellezo.Casino.Config.LocalStorage.instance.GetIntForUser(storageKey.Value, defaultValueToGet);
            }
            else
            {
                retVal =  Wellezo.Casino.Config.LocalStorage.instance.GetInt(storageKey.Value, defaultValueToGet);
            }

            storeResult.SetValue(retVal);
        }

        private void GetFloatValue()
        {
            float defaultValueToGet = (float)defaultValue.GetValue();
            float retVal;
            if (isUserSpecific)
            {
                retVal = Wellezo.Casino.Config.LocalStorage.instance.GetFloatForUser(storageKey.Value, defaultValueToGet);
            }
            else
            {
                retVal = Wellezo.Casino.Config.LocalStorage.instance.GetFloat(storageKey.Value, defaultValueToGet);
            }

            storeResult.SetValue(retVal);
        }

        private void GetBooleanValue()
        {
            bool defaultValueToGet = (bool)defaultValue.GetValue();
            bool retVal;
            if (isUserSpecific)
            {
                retVal = Wellezo.Casino.Config.LocalStorage.instance.GetBoolForUser(storageKey.Value, defaultValueToGet);
            }
            else
            {
                retVal = Wellezo.Casino.Config.LocalStorage.instance.GetBool(storageKey.Value, defaultValueToGet);
            }

            storeResult.SetValue(retVal);
        }

        private void GetStringValue()
        {
            // No unboxing happens for string: a null default is passed through as null, and a
            // non-string object throws on the cast.
            string defaultValueToGet = (string)defaultValue.GetValue();
            string retVal;
            if (isUserSpecific)
            {
                retVal = Wellezo.Casino.Config.LocalStorage.instance.GetStringForUser(storageKey.Value, defaultValueToGet);
            }
            else
            {
                retVal = Wellezo.Casino.Config.LocalStorage.instance.GetString(storageKey.Value, defaultValueToGet);
            }

            storeResult.SetValue(retVal);
        }
    }
}
