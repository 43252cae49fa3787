/*
 * Provides an attribute that marks a class as a poker feature: it passes the fixed Poker label to
 * CasinoFeatureAttribute together with the name it is given.
 */
using System;
using Wellezo.Casino.FeatureFramework;

namespace Wellezo.Poker.FeatureFramework
{
    /// <summary>
    /// Attribute to be used by all concrete Poker features.  Just sets the label to Poker automatically.
    /// 
    /// Example:
    /// 
    /// &#91;PokerFeature("MyAwesomePokerFeature")&#93;
    /// public class MyAwesomePokerFeature : CasinoFeatureFramework&#91;Poker&#93; { }
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    public class PokerFeatureAttribute : CasinoFeatureAttribute
    {
        public const string PokerLabel = "Poker"; //Constant to standardize usage of the feature label for Poker

        /// <summary>
        /// Ctor - Adds a Poker label and sets the name to the passed in value
        /// </summary>
        /// <param name="name">The name of the PokerFeature</param>
        public PokerFeatureAttribute(string name) : base(PokerLabel, name)
        {
            
        }
    }
}
