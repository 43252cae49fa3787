/*
 * Attribute that tags a class as a feature under an app name and a feature name; the public
 * constructor fixes the app name to "Casino".
 */
using System;

namespace Wellezo.Casino.FeatureFramework
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public class CasinoFeatureAttribute : FeatureAttribute
	{
		private const string CasinoLabel = "Casino";

		public readonly string appName;
		public readonly string name;
		/// <summary>
		/// Neither constructor sets this, so it keeps the default 0.
		/// </summary>
		public readonly uint variant;

		public CasinoFeatureAttribute(string name) : this(CasinoLabel, name)
		{}

		protected CasinoFeatureAttribute(string app, string name)
		{
			appName = app;
			this.name = name;
		}
	}
}
