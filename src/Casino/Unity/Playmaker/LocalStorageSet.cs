/*
 * Playmaker action that writes the value of one FSM variable under a key in the LocalStorage
 * singleton and finishes in the same frame. The variable's type selects one of four setters, and
 * isUserSpecific switches each between the per-user and shared calls, mirroring the getters in
 * LocalStorageGet.
 */
using HutongGames.PlayMaker;

namespace Wellezo.Casino.Unity.Playmaker
{
    [ActionCategory("Local Storage")]
    public class LocalStorageSet : FsmStateAction
    {
        [Tooltip("Key to store at")]
        public FsmString storageKey;

        /// <summary>
        /// Chooses the per-user setter family when true and the shared one when false.
        /// </summary>
        [Tooltip("Is the variable user specific?")]
        public bool isUserSpecific;

        [ActionSection("Value")]
        [Tooltip("Value to save")]
        public FsmVar storageValue;

        public override void OnEnter()
        {
            // Types other than int, float, bool and string are not written; the action still
            // finishes.
            var valueType = storageValue.RealType;
            if (valueType == typeof(int))
            {
                SetIntValue();
            }
            else if (valueType == typeof(float))
            {
                SetFloatValue();
            }
            else if (valueType == typeof(bool))
            {
                SetBooleanValue();
            }
            else if (valueType == typeof(string))
            {
                SetStringValue();
            }

            Finish();
        }

        private void SetIntValue()
        {
            // The unboxing cast matches the variable's own type, which the dispatch in OnEnter has
            // already confirmed.
            int value = (int)storageValue.GetValue();
            if (isUserSpecific)
            {
                Wellezo.Casino.Config.LocalStorage.instance.SetIntForUser(storageKey.Value, value);
            }
            else
            {
                Wellezo.Casino.Config.LocalStorage.instance.SetInt(storageKey.Value, value);
            }
        }

        private void SetFloatValue()
        {
            float value = (float)storageValue.GetValue();
            if (isUserSpecific)
            {
                Wellezo.Casino.Config.LocalStorage.instance.SetFloatForUser(storageKey.Value, value);
            }
            else
            {
                Wellezo.Casino.Config.LocalStorage.instance.SetFloat(storageKey.Value, value);
            }
        }

        private void SetBooleanValue()
        {
            bool value = (bool)storageValue.GetValue();
            if (isUserSpecific)
            {
                Wellezo.Casino.Config.LocalStorage.instance.SetBoolForUser(storageKey.Value, value);
            }
            else
            {
                Wellezo.Casino.Config.LocalStorage.instance.SetBool(storageKey.Value, value);
            }
        }

        private void SetStringValue()
        {
            // A null string is passed on to SetString or SetStringForUser unchanged.
            string value = (string)storageValue.GetValue();
            if (isUserSpecific)
            {
                Wellezo.Casino.Config.LocalStorage.instance.SetStringForUser(storageKey.Value, value);
            }
            else
            {
                Wellezo.Casino.Config.LocalStorage.instance.SetString(storageKey.Value, value);
            }
        }
    }
}
