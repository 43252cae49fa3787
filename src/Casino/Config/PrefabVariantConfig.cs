/*
 * Maps prefab names to other prefab names chosen by a variant key, kept in a serialized asset
 * singleton. GetVariantPrefabName first finds the first Mapping whose prefab name matches. It then
 * finds that mapping's first Variant whose key matches and returns that variant's prefab name. A
 * miss at either step returns the requested prefab name unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.Config
{
	public class PrefabVariantConfig : ScriptableObjectSingleton<PrefabVariantConfig>
	{
		public const string SettingsFilename = "PrefabVariantConfig.asset";
		public const string SettingsPath = "Games/Poker/Resources";

		[SerializeField]
		private List<Mapping> mappings;

		public PrefabVariantConfig()
		{
			mappings = new List<Mapping>();
		}

		/// <summary>
		/// When several mappings share a prefab name the earliest one wins; no match gives null.
		/// </summary>
		public Mapping this[string prefabName]
		{
			get
			{
				foreach(Mapping mapping in mappings)
				{
					if(mapping.Matches(prefabName))
					{
						return mapping;
					}
				}
				return null;
			}
		}

		public string GetVariantPrefabName(string prefabName, string variantName)
		{
			Mapping mapping = this[prefabName];
			return mapping == null
				? prefabName
				: mapping.GetVariantPrefabName(variantName);
		}

		[Serializable]
		public class Variant
		{
			[SerializeField]
			private string key;

			[SerializeField]
			private string prefabName;
			
			public Variant(string key, string prefabName)
			{
				this.key = key;
				this.prefabName = prefabName;
			}
			
			public string name
			{
				get { return prefabName; }
			}

			public bool Matches(string key)
			{
				return this.key == key;
			}
		}

		[Serializable]
		public class Mapping
		{
			[SerializeField]
			private string prefabName;

			[SerializeField]
			private Variant[] variants;

			/// <summary>
			/// Built lazily by the int indexer and not serialized.
			/// </summary>
			private Variant defaultVariant;

			public int VariantCount
			{
				// Counts only the serialized variants, not the default one served at index 0.
				get { return variants == null ? 0 : variants.Length; }
			}

			public Variant this[int index]
			{
				get
				{
					// Index 0 is the default variant, with a null key and this mapping's own
					// prefab name; any index i above 0 reads variants[i - 1], so with two variants
					// the valid indices are 0, 1 and 2.
					if(index == 0)
					{
						defaultVariant = defaultVariant ?? new Variant(null, prefabName);
						return defaultVariant;
					}
					else
					{
						return variants[index - 1];
					}
				}
			}

			public Variant this[string name]
			{
				get
				{
					foreach(Variant variant in variants)
					{
						if(variant.Matches(name))
						{
							return variant;
						}
					}
					return null;
				}
			}

			public bool Matches(string prefabName)
			{
				return this.prefabName == prefabName;
			}

			public string GetVariantPrefabName(string variantName)
			{
				Variant variant = this[variantName];
				return variant == null
					? prefabName
					: variant.name;
			}
		}
	}
}
