/*
 * Attribute for classes only that records a screen name passed to its constructor.
 */
namespace Wellezo.Casino.Unity.UI
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public class ScreenNameAttribute : Attribute
    {
        public string name;

        public ScreenNameAttribute(string name)
        {
            this.name = name;
        }
    }
}
