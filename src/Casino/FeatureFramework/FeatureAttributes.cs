using System;
using Wellezo.Casino.FeatureFramework;

namespace Wellezo.Casino.FeatureFramework
{
	public abstract class FeatureAttribute : Attribute
	{
		protected FeatureAttribute()
		{
		}
	}
	
	/// <summary>
	/// Names an alternate <see cref="Feature"/> type together with the variant value it belongs to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
	public sealed class FeatureVariantAttribute : FeatureAttribute
	{
		public readonly Type type;
		public readonly int variant;
		
		/// <summary>
		/// AllowMultiple lets one class list several variants. A type that is not a Feature, or a
		/// null type, throws here when the attribute is read.
		/// </summary>
		public FeatureVariantAttribute(Type type, int variant)
		{
			if (!typeof(Feature).IsAssignableFrom(type)) {
				throw new InvalidOperationException("Input type must be a feature");
			}
			this.type = type;
			this.variant = variant;
		}
	}
}
