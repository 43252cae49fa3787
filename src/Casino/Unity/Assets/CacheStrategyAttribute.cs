/*
 * Tags a class with a name under which CacheStrategyFactory registers it, provided the class also
 * implements ICacheStrategy.
 */
using System;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.Assets
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class CacheStrategyAttribute : Attribute
    {
        public CacheStrategyAttribute(string name)
        {
            this.name = name;
        }
        public string name { get; private set; }
    }

}
