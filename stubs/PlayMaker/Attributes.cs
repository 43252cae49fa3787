// Stands in for PlayMaker's action attributes and their enums (HutongGames.PlayMaker): editor
// hints on FsmStateAction classes and fields. They only carry their arguments.
using System;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// Only five of PlayMaker's many action categories are declared. For any other category, use
    /// the string constructor.
    /// </summary>
    public enum ActionCategory
    {
        Audio,
        Debug,
        Device,
        Logic,
        Math
    }

    /// <summary>
    /// Only three of PlayMaker's UIHint values are declared here.
    /// </summary>
    public enum UIHint
    {
        Variable,
        FsmInt,
        FsmString
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(ActionCategory category)
        {
            Category = category.ToString();
        }

        public ActionCategoryAttribute(string category)
        {
            Category = category;
        }

        public string Category { get; private set; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UIHintAttribute : Attribute
    {
        public UIHintAttribute(UIHint hint)
        {
            Hint = hint;
        }

        public UIHint Hint { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredFieldAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideTypeFilterAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TitleAttribute : Attribute
    {
        public TitleAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionSectionAttribute : Attribute
    {
        public ActionSectionAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CheckForComponentAttribute : Attribute
    {
        public CheckForComponentAttribute(Type type0)
        {
            Type0 = type0;
        }

        public Type Type0 { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HasFloatSliderAttribute : Attribute
    {
        public HasFloatSliderAttribute(float minValue, float maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public float MinValue { get; private set; }

        public float MaxValue { get; private set; }
    }
}
