using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using Wellezo.Casino;
using Wellezo.Poker.Slots.Common.Smartfox.Packets.Response;
using Wellezo.Poker.Slots.Common.UI;

namespace Wellezo.Poker.Slots.Common.UI.PlayMaker
{
    /// <summary>
    /// Retrieves some data from the local SpinResponse
    /// </summary>
    [ActionCategory("Slots")]
    [Tooltip("Retrieves data from the current SlotsSpin response, if available.")]
    public class GetSpinResponseData : FsmStateAction
    {
        public const string LogChannel = "SlotsDebug";

        /// <summary>
        /// The owner of the SlotsBehavior being used.
        /// </summary>
        [RequiredField]
        [Tooltip("GameObject that has a SlotsBehavior attached")]
        [CheckForComponent(typeof(SlotsBehavior))]
        public FsmOwnerDefault ownerGameObject;

        /// <summary>
        /// Store the value here.
        /// You must create and assign an object variable to store the value.
        /// </summary>
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [HideTypeFilter]
        public FsmVar storeValue;

        /// <summary>
        /// The name of the property to read from the current SlotsSpin response
        /// </summary>
        [RequiredField]
        [Tooltip("The name of the property to be retrieved from the spin response")]
        public FsmString responsePropertyName;

        /// <summary>
        /// Repeat every frame. Useful if you want to wait for all the reels to be finished spinning.
        /// </summary>
        [Tooltip("Repeat every frame.")]
        public bool everyFrame;

        protected GameObject cachedGameObject = null;
        protected SlotsUIStateMachine cachedUIStateMachine = null;
        protected NamedVariable targetVariable = null;

        public override void Reset()
        {
            ownerGameObject = null;
            storeValue = new FsmVar();
            responsePropertyName = string.Empty;
            everyFrame = false;
        }

        /// <summary>
        /// Runs once on entry; with everyFrame off, the action finishes right away and OnUpdate is
        /// not used.
        /// </summary>
        public override void OnEnter()
        {
            Initialize();
            DoGetSpinResponseData();
            if (!everyFrame)
            {
                Finish();
            }
        }

        /// <summary>
        /// Note: if everyFrame is off this action will only run once.
        /// </summary>
        public override void OnUpdate()
        {
            DoGetSpinResponseData();
        }

        protected void Initialize()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(ownerGameObject);
            if (go == null)
            {
                return;
            }

            // The variable lookup and the component lookup are redone only when the owner object
            // changes.
            if (go != cachedGameObject)
            {
                targetVariable = Fsm.Variables.GetVariable(storeValue.variableName);
                // Runs before the null check, so the type is set from a possibly null variable;
                // the log below is the only sign of a missing variable.
                storeValue.Type = FsmUtility.GetVariableType(targetVariable);
                
                    
                if(targetVariable == null)
                {
                    Log.instance.Channel(LogChannel, "Missing Variable: " + storeValue.variableName);
                }
                
                // The object is cached even when it has no SlotsBehavior, so a later entry with
                // the same object will not retry the lookup.
                cachedGameObject = go;

                SlotsBehavior slotsBehavior = go.GetComponent<SlotsBehavior>();
                if (slotsBehavior == null)
                {
                    return;
                }

                cachedUIStateMachine = slotsBehavior.stateMachine;
            }
        }

        protected void DoGetSpinResponseData()
        {
            // Needs Initialize to have found a SlotsBehavior; cachedUIStateMachine stays null
            // otherwise.
            SlotsSpin response = cachedUIStateMachine.slotMachineModel.spinResponse;
            // There is no response before the first spin result, so nothing is stored and the
            // variable keeps its old value.
            if (response == null)
            {
                return;
            }
            
            // The property is looked up by name through reflection, so renaming a SlotsSpin
            // property silently breaks graphs that read it.
            System.Reflection.PropertyInfo propInfo = response.GetType().GetProperty( responsePropertyName.Value );
            if (propInfo == null)
            {
                Log.instance.Channel(LogChannel, "Property '" + responsePropertyName.Value + "' not found on spinResponse");
                return;
            }

            object propValue = propInfo.GetValue( response, null); 
            // A property that returns null falls back to its declared type.
            System.Type propType = propValue != null ? propValue.GetType() : propInfo.PropertyType;
               
            // The runtime type is matched exactly; types such as long, double or enums are not
            // converted and go to the unsupported-type log.
            if( propType == typeof(bool) )
            {
                storeValue.boolValue = (bool)propValue;
            }
            else if( propType == typeof(float) )
            {
                storeValue.floatValue = (float)propValue;
            }
            else if( propType == typeof(int) )
            {
                storeValue.intValue = (int)propValue;
            }
            else if( propType == typeof(string) )
            {
                storeValue.SetValue((string)propValue);
            }
            else
            {
                Log.instance.Channel(LogChannel, "Property '" + responsePropertyName.Value + "' is of type unsupported by PlayMaker: " + propType);
            }
        }
    }
}
