// Stands in for PlayMaker's FsmVar (HutongGames.PlayMaker): an action field that takes a variable
// of any type. It holds a value of its Type; once the FSM binds it to the variable named by
// variableName, reads and writes go to that variable.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [Serializable]
    public class FsmVar
    {
        public string variableName = string.Empty;
        public VariableType type = VariableType.Unknown;

        [NonSerialized] private NamedVariable namedVar;
        private object localValue;

        public FsmVar() { }

        public VariableType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>The FSM variable this field reads and writes, when bound.</summary>
        internal NamedVariable NamedVar
        {
            get { return namedVar; }
            set
            {
                namedVar = value;
                if (value != null)
                {
                    variableName = value.Name;
                    type = value.VariableType;
                }
            }
        }

        public Type RealType
        {
            get
            {
                switch (type)
                {
                    case VariableType.Float: return typeof(float);
                    case VariableType.Int: return typeof(int);
                    case VariableType.Bool: return typeof(bool);
                    case VariableType.String: return typeof(string);
                    case VariableType.GameObject: return typeof(GameObject);
                    case VariableType.Vector3: return typeof(Vector3);
                    case VariableType.Object: return typeof(UnityEngine.Object);
                    default: return null;
                }
            }
        }

        public object GetValue()
        {
            if (namedVar != null)
            {
                return namedVar.RawValue;
            }
            if (localValue == null || localValue.GetType() != RealType)
            {
                localValue = DefaultOf(type);
            }
            return localValue;
        }

        public void SetValue(object value)
        {
            if (namedVar != null)
            {
                namedVar.RawValue = value;
            }
            else
            {
                localValue = value;
            }
        }

        public int intValue
        {
            get { return Read<int>(); }
            set { SetValue(value); }
        }

        public float floatValue
        {
            get { return Read<float>(); }
            set { SetValue(value); }
        }

        public bool boolValue
        {
            get { return Read<bool>(); }
            set { SetValue(value); }
        }

        public string stringValue
        {
            get { return Read<string>() ?? string.Empty; }
            set { SetValue(value); }
        }

        private T Read<T>()
        {
            object value = namedVar != null ? namedVar.RawValue : localValue;
            return value is T ? (T)value : default(T);
        }

        private static object DefaultOf(VariableType type)
        {
            switch (type)
            {
                case VariableType.Float: return 0f;
                case VariableType.Int: return 0;
                case VariableType.Bool: return false;
                case VariableType.String: return string.Empty;
                case VariableType.Vector3: return Vector3.zero;
                default: return null;
            }
        }

        internal FsmVar Copy()
        {
            FsmVar copy = (FsmVar)MemberwiseClone();
            copy.namedVar = null;
            return copy;
        }

        public override string ToString()
        {
            object value = GetValue();
            return value == null ? "None" : value.ToString();
        }
    }
}
