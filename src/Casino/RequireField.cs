using System;

namespace Wellezo.Casino
{
    /// <summary>
    /// Marks a serialized field that must be set in the editor for its component to work (as
    /// [RequireField, SerializeField]). It only marks the field; the components check their own
    /// fields (AssertTrue) where a missing value matters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class RequireFieldAttribute : Attribute
    {
    }
}
