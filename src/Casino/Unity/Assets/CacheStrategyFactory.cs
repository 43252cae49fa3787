/*
 * Records cache strategy types by name through the AddClass override, then builds a strategy by
 * name on request. Creation passes the config dictionary as the only constructor argument, so a
 * registered type needs a constructor taking one CheckableDictionary. Any failure is logged and
 * yields null.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.Assets
{
	/// <summary>
	/// Cache strategy factory.
	/// </summary>
	public class CacheStrategyFactory : ClassRegistry<ICacheStrategy, CacheStrategyAttribute>
	{
		#region Data

		private readonly Dictionary<string, Type> cacheStrategyTypes = new Dictionary<string, Type>();
		
		#endregion

		#region ClassRegistry

		protected override void Init()
		{
		}

		protected override void AddClass(Type type, CacheStrategyAttribute attribute)
		{
			if (IsValidType(type))
			{
				// A later type with the same name replaces the earlier one rather than throwing.
				cacheStrategyTypes[attribute.name] = type;
			}
		}

		private bool IsValidType(Type type)
		{
			// The type needs the custom CacheStrategyAttribute and it has to implement ICacheStrategy
			return Reflection.GetCustomAttribute(type, typeof(CacheStrategyAttribute), false) != null && typeof(ICacheStrategy).IsAssignableFrom(type);
		}
		
		#endregion
		
		#region Creation

		public ICacheStrategy CreateCacheStrategy(string typeName, CheckableDictionary parameters)
		{
			if (typeName == null)
			{
				Singleton<Log>.instance.Warning("CacheStrategyFactory: null type name");
				return null;
			}
			if (parameters == null)
			{
				Singleton<Log>.instance.Warning("CacheStrategyFactory: null parameters, typeName={0}", typeName);
				return null;
			}
			
			// Unknown names are warned about and return null, like null arguments.
			if (cacheStrategyTypes.ContainsKey(typeName))
			{
				Type type = cacheStrategyTypes[typeName];
				try
				{
					// A constructor exception, or a type with no matching constructor, is caught
					// below and ends in null.
					return Activator.CreateInstance(type, new object[] { parameters }) as ICacheStrategy;
				}
				catch (System.Exception e)
				{
					Singleton<Log>.instance.LogException(e, "CacheStrategyFactory: Failed to create cache strategy instance", "Cache");
				}
			}
			else
			{
				Singleton<Log>.instance.Warning("CacheStrategyFactory: Invalid type name given, typeName={0}", typeName);
			}

			return null;
		}
		#endregion
	}
}
