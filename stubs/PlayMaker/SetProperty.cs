// Stands in for PlayMaker's SetProperty action (HutongGames.PlayMaker.Actions) and the FsmProperty
// it holds (HutongGames.PlayMaker): on entering its state it sets a property of an object (a
// component) to a string value, its own or an FSM variable's (a label's text from a variable),
// and is done at once. Only string properties are kept here.
using System;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [Serializable]
    public class FsmProperty
    {
        /// <summary>The object whose property is set.</summary>
        public FsmObject TargetObject = new FsmObject();

        /// <summary>The property's name.</summary>
        public string PropertyName = string.Empty;

        /// <summary>The value set.</summary>
        public FsmString StringParameter = new FsmString();

        public void SetValue()
        {
            UnityEngine.Object target = TargetObject == null ? null : TargetObject.Value;
            if (target == null || string.IsNullOrEmpty(PropertyName))
            {
                return;
            }
            PropertyInfo property = target.GetType().GetProperty(PropertyName, BindingFlags.Instance | BindingFlags.Public);
            if (property == null || !property.CanWrite)
            {
                Debug.LogError("FsmProperty: no property " + PropertyName + " to set on " + target.GetType().Name);
                return;
            }
            property.SetValue(target, StringParameter == null ? null : StringParameter.Value, null);
        }

        internal FsmProperty Copy()
        {
            FsmProperty copy = (FsmProperty)MemberwiseClone();
            copy.TargetObject = TargetObject == null ? null : (FsmObject)TargetObject.Copy();
            copy.StringParameter = StringParameter == null ? null : (FsmString)StringParameter.Copy();
            return copy;
        }
    }
}

namespace HutongGames.PlayMaker.Actions
{
    [Serializable]
    public class SetProperty : FsmStateAction
    {
        public FsmProperty targetProperty = new FsmProperty();

        public override void OnEnter()
        {
            targetProperty.SetValue();
            Finish();
        }
    }
}
