using System;
using System.Collections.Generic;

namespace Wellezo.Casino.Platform
{
	/// <summary>
	/// Base of the registries that are built from all TBase classes of the game's assembly carrying
	/// TAttribute (or an attribute derived from it). On construction the subclass gets every such
	/// class with all its attributes at once, so it can register them in the order it needs.
	/// </summary>
	public abstract class TypeRegistry<TBase, TAttribute>
		where TBase : class
		where TAttribute : Attribute
	{
		protected TypeRegistry()
		{
			IDictionary<Type, TAttribute[]> types = new Dictionary<Type, TAttribute[]>();
			foreach (Type type in Reflection.GetTypesWithAttribute<TAttribute>())
			{
				if (!typeof(TBase).IsAssignableFrom(type))
				{
					Log.instance.Warning("TypeRegistry skips type={0}, which carries {1} but is not a {2}", type, typeof(TAttribute).Name, typeof(TBase).Name);
					continue;
				}
				object[] attributes = type.GetCustomAttributes(typeof(TAttribute), false);
				TAttribute[] typed = new TAttribute[attributes.Length];
				Array.Copy(attributes, typed, attributes.Length);
				types[type] = typed;
			}
			RegisterTypes(types);
		}

		protected abstract void RegisterTypes(IDictionary<Type, TAttribute[]> types);
	}
}
