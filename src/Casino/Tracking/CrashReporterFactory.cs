using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Utility.Compilation;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Casino.Tracking
{
	/// <summary>
	/// Factory for generating instances of ICrashReporters
	/// 
	/// Provides the automatic registration of ICrashReporter given some information about the types using the CrashReporter
	/// Attribute.
	/// </summary>
	public class CrashReporterFactory : ClassRegistry<ICrashReporter, CrashReporterAttribute>
	{
		/// <summary>
		/// Holds types rather than instances, grouped by reporter kind, and only for the platform
		/// currently running.
		/// </summary>
		private Dictionary<CrashReporterAttribute.ReporterType, HashSet<Type>> crashReporters;

		public CrashReporterFactory() : base() {}

		protected override void Init()
		{
			this.crashReporters = new Dictionary<CrashReporterAttribute.ReporterType, HashSet<Type>>();
		}

		/// <summary>
		/// Registers a class only when its attribute names the running platform; all other
		/// attributes are ignored.
		/// </summary>
		protected override void AddClass(Type systemType, CrashReporterAttribute crashReporterAttribute)
		{
			if ((CompilationUtilites.IsAndroid() && crashReporterAttribute.platform == CrashReporterAttribute.Platform.Android) ||
				(CompilationUtilites.IsIos() && (crashReporterAttribute.platform == CrashReporterAttribute.Platform.iOS)) ||
				(CompilationUtilites.IsEditor() && crashReporterAttribute.platform == CrashReporterAttribute.Platform.Editor) ||
                (CompilationUtilites.IsWindows() && crashReporterAttribute.platform == CrashReporterAttribute.Platform.Windows))
			{
				RegisterCrashReporter(crashReporterAttribute.reporterType, systemType);
			}
		}

		private void RegisterCrashReporter(CrashReporterAttribute.ReporterType reporterType, Type systemType)
		{
			// Is this class actually a crash reporter implementor?
			if (!typeof(ICrashReporter).IsAssignableFrom(systemType))
			{
				Log.instance.Warning("Attempting to register type=" + systemType + " as ICrashReporter");
				return;
			}

			// Logs on any later registration under the same kind; the earlier types stay and the
			// new one is added beside them.
			if (this.crashReporters.ContainsKey(reporterType))
			{
				Debug.LogError("Overwriting previously registered crash reporter of type=" + reporterType);
			}

			if (!this.crashReporters.ContainsKey(reporterType))
			{
				this.crashReporters[reporterType] = new HashSet<Type>();
			}

			if (!this.crashReporters[reporterType].Contains(systemType))
			{
				this.crashReporters[reporterType].Add(systemType);
			}
		}

		/// <summary>
		/// Generates a HashSet for all crash reporters registered of a specific type
		/// </summary>
		/// <param name="reporterType">
		/// A <see cref="CrashReporterAttribute.ReporterType"/>
		/// </param>
		/// <returns>
		/// A HashSet of <see cref="ICrashReporter"/>
		/// </returns>
		public HashSet<ICrashReporter> ReportersOfType(CrashReporterAttribute.ReporterType reporterType)
		{
			HashSet<ICrashReporter> crashReportersOfSelectedType = new HashSet<ICrashReporter>();
			// Assuming it has been registered
			if (this.crashReporters.ContainsKey(reporterType))
			{
				var typesToMakeInstancesOf = this.crashReporters[reporterType];
				foreach (var type in typesToMakeInstancesOf)
				{
					crashReportersOfSelectedType.Add(Activator.CreateInstance(type) as ICrashReporter);
				}
			}
			return crashReportersOfSelectedType;
		}
	}
}
