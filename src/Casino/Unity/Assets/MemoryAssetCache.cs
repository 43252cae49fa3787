using UnityEngine;
using System;
using System.Collections.Generic;

namespace Wellezo.Casino.Unity.Assets
{
/// <summary>
/// Holds only weak references, so cached assets can still be collected. GetAsset and
/// CleanupUnloadedAssets drop entries whose target is gone.
/// </summary>
public class MemoryAssetCache {

	private Dictionary<string,System.WeakReference> manifest = new Dictionary<string,System.WeakReference>();

	/// <param name="identifier">String identifier, non null, gets overwritten on re-set.</param>
	/// <param name="asset">Any unity asset.</param>
	public bool AddAsset(string identifier, UnityEngine.Object asset)
	{
		if(string.IsNullOrEmpty(identifier)){
			Log.instance.Error("Ignoring asset add with no identifier");
			return false;
		}
		else if(asset == null)
		{
			Log.instance.Error("Ignoring null asset, identifier=\"{0}\"", identifier);
			return false;
		}

		// Adding an identifier again replaces its previous reference.
		manifest[identifier] = new WeakReference(asset);

		return true;
	}

	/// <summary>
	/// Tries to retrieve an asset with specified identifier.
	/// </summary>
	/// <returns>The asset at key.</returns>
	/// <param name="identifier">Identifier.</param>
	public UnityEngine.Object GetAsset(string identifier)
	{
		WeakReference asset = null;

		// See if we are referencing an asset with this identifier and return it if so.
		if(!manifest.TryGetValue(identifier, out asset))
		{
			return null;
		}
		else if(asset == null)
		{
			// No reference is stored, remove it...
			manifest.Remove(identifier);
			return null;
		}
		else if(!asset.IsAlive || asset.Target == null)
		{
			// If we have a reference, but the asset is dead, remove it from the cache
			// and return nothing.
			manifest.Remove(identifier);
			return null;
		}

		return asset.Target as UnityEngine.Object ;
	}

	/// <summary>
	/// Checks the assets that are still loaded, and removes any that don't still exist.
	/// </summary>
	public void CleanupUnloadedAssets()
	{
		// Keys are collected first because removing from a dictionary while enumerating it
		// invalidates the enumerator.
		List<string> assetsToRemove = new List<string>();

		Dictionary<string,System.WeakReference>.Enumerator enumerator = manifest.GetEnumerator();
		while(enumerator.MoveNext())
		{
			string identifier = enumerator.Current.Key;
			WeakReference asset = enumerator.Current.Value;
			
			if(!asset.IsAlive || asset.Target == null)
			{
				assetsToRemove.Add(identifier);
			}
		}
	
		int count = assetsToRemove.Count;
		for(int i = 0; i < count; ++i)
		{
			manifest.Remove(assetsToRemove[i]);
		}
	}
}
}
