using System;

namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// Wraps any value into a rich me model - can encapsulate events, xml, etc to be used throughout systems
    /// </summary>
    [Serializable]
    public class ValueWrapper<T>
    {
		public ValueWrapper() 
		{
			rawValue = default(T);
		}

        public ValueWrapper(T rawValue)
        {
            this.rawValue = rawValue;
        }

        /// <summary>
        /// Only subclasses can replace the value after construction.
        /// </summary>
        public T rawValue { get; protected set; }
		
		public override string ToString()
		{
			// A null value prints as an empty string.
			return string.Format("{0}", rawValue);
		}
    }
}
