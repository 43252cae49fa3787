// Stands in for PlayMaker's FSM variables (HutongGames.PlayMaker): NamedVariable and the typed
// FsmFloat/FsmInt/FsmBool/FsmString/FsmGameObject/FsmObject/FsmVector3. A variable holds its
// value; one that an action field names (UseVariable with a Name) is swapped for the FSM's
// variable of that name when the FSM starts (see Fsm.BindAction), so reads and writes go to it.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// This stub holds only these types. PlayMaker's VariableType also has others, such as Vector2
    /// and Color, so values taken from it may not map onto this enum.
    /// </summary>
    public enum VariableType
    {
        Unknown = -1,
        Float,
        Int,
        Bool,
        GameObject,
        String,
        Vector3,
        Object
    }

    [Serializable]
    public abstract class NamedVariable
    {
        public string name = string.Empty;
        public bool useVariable;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>The field refers to an FSM variable instead of holding its own value.</summary>
        public bool UseVariable
        {
            get { return useVariable; }
            set { useVariable = value; }
        }

        /// <summary>Set to "None": refers to a variable but names none.</summary>
        public bool IsNone
        {
            get { return useVariable && string.IsNullOrEmpty(name); }
        }

        public abstract VariableType VariableType { get; }

        public abstract object RawValue { get; set; }

        internal NamedVariable Copy()
        {
            return (NamedVariable)MemberwiseClone();
        }

        public override string ToString()
        {
            object value = RawValue;
            return value == null ? "None" : value.ToString();
        }
    }

    [Serializable]
    public class FsmFloat : NamedVariable
    {
        public float value;

        public FsmFloat() { }

        public FsmFloat(string name) { this.name = name; }

        public float Value { get { return value; } set { this.value = value; } }

        public override VariableType VariableType { get { return VariableType.Float; } }

        public override object RawValue { get { return value; } set { this.value = Convert.ToSingle(value); } }

        public static implicit operator FsmFloat(float value)
        {
            return new FsmFloat { value = value };
        }
    }

    [Serializable]
    public class FsmInt : NamedVariable
    {
        public int value;

        public FsmInt() { }

        public FsmInt(string name) { this.name = name; }

        public int Value { get { return value; } set { this.value = value; } }

        public override VariableType VariableType { get { return VariableType.Int; } }

        public override object RawValue { get { return value; } set { this.value = Convert.ToInt32(value); } }

        public static implicit operator FsmInt(int value)
        {
            return new FsmInt { value = value };
        }
    }

    [Serializable]
    public class FsmBool : NamedVariable
    {
        public bool value;

        public FsmBool() { }

        public FsmBool(string name) { this.name = name; }

        public bool Value { get { return value; } set { this.value = value; } }

        public override VariableType VariableType { get { return VariableType.Bool; } }

        public override object RawValue { get { return value; } set { this.value = Convert.ToBoolean(value); } }

        public static implicit operator FsmBool(bool value)
        {
            return new FsmBool { value = value };
        }
    }

    [Serializable]
    public class FsmString : NamedVariable
    {
        public string value = string.Empty;

        public FsmString() { }

        public FsmString(string name) { this.name = name; }

        public string Value { get { return value ?? string.Empty; } set { this.value = value; } }

        public override VariableType VariableType { get { return VariableType.String; } }

        public override object RawValue { get { return Value; } set { this.value = value == null ? null : value.ToString(); } }

        public override string ToString()
        {
            return Value;
        }

        public static implicit operator FsmString(string value)
        {
            return new FsmString { value = value };
        }
    }

    [Serializable]
    public class FsmGameObject : NamedVariable
    {
        public GameObject value;

        public FsmGameObject() { }

        public FsmGameObject(string name) { this.name = name; }

        public GameObject Value { get { return value; } set { this.value = value; } }

        public override VariableType VariableType { get { return VariableType.GameObject; } }

        public override object RawValue { get { return value; } set { this.value = value as GameObject; } }

        public static implicit operator FsmGameObject(GameObject value)
        {
            return new FsmGameObject { value = value };
        }
    }

    [Serializable]
    public class FsmObject : NamedVariable
    {
        public UnityEngine.Object value;

        public FsmObject() { }

        public FsmObject(string name) { this.name = name; }

        public UnityEngine.Object Value { get { return value; } set { this.value = value; } }

        public override VariableType VariableType { get { return VariableType.Object; } }

        public override object RawValue { get { return value; } set { this.value = value as UnityEngine.Object; } }

        public static implicit operator FsmObject(UnityEngine.Object value)
        {
            return new FsmObject { value = value };
        }
    }

    [Serializable]
    public class FsmVector3 : NamedVariable
    {
        public Vector3 value;

        public FsmVector3() { }

        public FsmVector3(string name) { this.name = name; }

        public Vector3 Value { get { return value; } set { this.value = value; } }

        public override VariableType VariableType { get { return VariableType.Vector3; } }

        public override object RawValue { get { return value; } set { this.value = value is Vector3 ? (Vector3)value : Vector3.zero; } }

        public static implicit operator FsmVector3(Vector3 value)
        {
            return new FsmVector3 { value = value };
        }
    }

    public static class FsmUtility
    {
        public static VariableType GetVariableType(NamedVariable variable)
        {
            return variable == null ? VariableType.Unknown : variable.VariableType;
        }
    }
}
