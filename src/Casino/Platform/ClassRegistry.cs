using System;
using System.Collections.Generic;

namespace Wellezo.Casino.Platform
{
	/// <summary>
	/// Base of the registries that find their classes by attribute (features, crash reporters, cache
	/// strategies). On construction it calls Init, then AddClass once for each TAttribute on each
	/// class of the game's assembly that carries one. Subclasses check the type themselves. It also
	/// keeps named instances that a subclass caches.
	/// </summary>
	public abstract class ClassRegistry<TBase, TAttribute>
		where TBase : class
		where TAttribute : Attribute
	{
		protected readonly Dictionary<string, TBase> classInstances = new Dictionary<string, TBase>();

		protected ClassRegistry()
		{
			Init();
			foreach (Type type in Reflection.GetTypesWithAttribute<TAttribute>())
			{
				foreach (object attribute in type.GetCustomAttributes(typeof(TAttribute), false))
				{
					AddClass(type, (TAttribute) attribute);
				}
			}
		}

		protected abstract void Init();

		protected abstract void AddClass(Type type, TAttribute attribute);

		protected void CacheInstance(string key, TBase instance)
		{
			classInstances[key] = instance;
		}

		/// <summary>
		/// The instance cached under key, or null when there is none or it is not a T.
		/// </summary>
		protected T GetCachedInstance<T>(string key) where T : class, TBase
		{
			TBase instance;
			if (classInstances.TryGetValue(key, out instance))
			{
				return instance as T;
			}
			return null;
		}

		public virtual void ClearInstanceCache()
		{
			classInstances.Clear();
		}
	}
}
