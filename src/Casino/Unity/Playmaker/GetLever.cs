/*
 * Playmaker action that reads a named lever from CasinoApp.instance.levers into an int, float,
 * bool or string variable and finishes in the same frame. The type of storeResult picks which
 * typed Get call runs, and defaultResult supplies the fallback passed to that call. ErrorCheck
 * flags in the editor a destination type outside those four, or a default whose type differs from
 * the destination.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Wellezo.Casino.Unity.Playmaker
{
    public class GetLever : FsmStateAction
    {
        [Tooltip("Name of the lever to get")]
        public string leverName;

        [ActionSection("Store Result")]
        [Tooltip("Store the result of the method call.")]
        [UIHint(UIHint.Variable)]
        public FsmVar storeResult;

        [ActionSection("Default Lever Value")]
        [Tooltip("Default value if the lever is not found or does not match the destination type")]
        public FsmVar defaultResult;

        public override void Reset()
        {
            leverName = string.Empty;
            storeResult = null;
            defaultResult = null;
        }

        public override string ErrorCheck()
        {
            // With either variable unset there is nothing to compare, so no error is reported.
            if (defaultResult == null || storeResult == null)
            {
                return string.Empty;
            }

            Type destinationType = storeResult.RealType;
            if (destinationType != typeof(int) &&
                destinationType != typeof(float) &&
                destinationType != typeof(bool) &&
                destinationType != typeof(string))
            {
                return string.Format("Unsupported lever type {0}", destinationType);
            }

            if (defaultResult.RealType != storeResult.RealType)
            {
                return "Type of the store result does not match the type of the default value";
            }

            return string.Empty;
        }

        public override void OnEnter()
        {
            // storeResult is read without a null check, so it must be assigned before the state
            // runs.
            Type destinationType = storeResult.RealType;
            if (destinationType == typeof(int))
            {
                // When no default is given, the type's own zero value is used; for example, a
                // float destination with a default of 0.5 calls Get<float>(leverName, 0.5) and
                // stores whatever it returns.
                int defaultValue = 0;
                if (defaultResult != null)
                {
                    defaultValue = defaultResult.intValue;
                }

                int leverValue = CasinoApp.instance.levers.Get<int>(leverName, defaultValue);
                storeResult.SetValue(leverValue);
            }
            else if (destinationType == typeof(float))
            {
                float defaultValue = 0f;
                if (defaultResult != null)
                {
                    defaultValue = defaultResult.floatValue;
                }

                float leverValue = CasinoApp.instance.levers.Get<float>(leverName, defaultValue);
                storeResult.SetValue(leverValue);
            }
            else if (destinationType == typeof(bool))
            {
                bool defaultValue = false;
                if (defaultResult != null)
                {
                    defaultValue = defaultResult.boolValue;
                }

                bool leverValue = CasinoApp.instance.levers.Get<bool>(leverName, defaultValue);
                storeResult.SetValue(leverValue);
            }
            else if (destinationType == typeof(string))
            {
                string defaultValue = string.Empty;
                if (defaultResult != null)
                {
                    defaultValue = defaultResult.stringValue;
                }

                string leverValue = CasinoApp.instance.levers.Get<string>(leverName, defaultValue);
                storeResult.SetValue(leverValue);
            }

            // A destination of any other type stores nothing, and the action still finishes.
            Finish();
        }
    }
}
