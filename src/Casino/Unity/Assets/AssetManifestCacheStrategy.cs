using System;
using System.Collections.Generic;
using UnityEngine;

using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.Assets
{
	/// <summary>
	/// The factory finds this class by this name.
	/// </summary>
	[CacheStrategy(Name)]
	public class AssetManifestCacheStrategy : ICacheStrategy
	{
		/// <summary>
		/// 200 * 1024 * 1024 bytes.
		/// </summary>
		private const long DefaultSize = 209715200L; //200MB
		
		public const string Name = "AssetManifest";

		public AssetManifestCacheStrategy() : this(DefaultSize)
		{
		}

		public AssetManifestCacheStrategy(long requestedMaximumSize)
		{
			maximumSize = requestedMaximumSize;

			// Directory creation failures are logged, not thrown, so construction still succeeds
			// without the directory.
			string directoryPath = System.IO.Path.Combine(Singleton<DiskCache>.instance.cachePath, targetPath);
			if (!System.IO.Directory.Exists(directoryPath))
			{
				try
				{
					System.IO.Directory.CreateDirectory(directoryPath);
				}
				catch (System.IO.IOException e)
				{
					Singleton<Log>.instance.LogException(e, "AssetManifestCacheStrategy constructor encountered IOException", "Asset");
					Singleton<DiskCache>.instance.NotifyIOException(e);
				}
				catch (Exception e)
				{
					Singleton<Log>.instance.LogException(e, "AssetManifestCacheStrategy constructor encountered exception", "Asset");
				}
			}
		}

		/// <summary>
		/// Used by CacheStrategyFactory, which constructs strategies with their config dictionary.
		/// </summary>
		public AssetManifestCacheStrategy(CheckableDictionary config) : this(ValidateAndGetMaximumSize(config))
		{
			
		}

		public long maximumSize { get; protected set; }

		private static long ValidateAndGetMaximumSize(CheckableDictionary config)
		{
			// A missing key or a non-long value falls back to the 200MB default with a warning.
			if (config.Contains("maximumSize") && config.KeyIsType<long>("maximumSize"))
			{
				return config.GetLongStrict("maximumSize");
			}

			Singleton<Log>.instance.Warning("AssetManifestCacheStrategy: Config provides no maximum size, config={0}", config);
			return DefaultSize;
		}

		#region ICacheStrategy
		public string category
		{
			get
			{
				return Name;
			}
		}

		public string targetPath
		{
			get
			{
				return @"Cache/AssetManifest";
			}
		}

		public void OnFileAdded(DiskCache.CacheEntry newEntry, DiskCacheManifest cacheManifest)
		{
			 // do nothing
		}

		public bool IsOKToCacheFile(DiskCache.CacheEntry newEntry, DiskCacheManifest cacheManifest)
		{
			// if we can store the file right away then we'll return true
			long estimatedSizeOfCategory = cacheManifest.GetSizeOfCategory(newEntry.cacheCategory);

			// E.g. max 200MB, category at 190MB, new file 15MB: 10MB available, so 5MB must be
			// freed first.
			if ((estimatedSizeOfCategory + newEntry.size) > maximumSize)
			{ // we need to free up some space
				long availableSize = maximumSize - estimatedSizeOfCategory;
				long remainingSpaceRequired = newEntry.size - availableSize;

				long actualFreedSpace = FreeDiskSpace(remainingSpaceRequired, cacheManifest, newEntry.cacheCategory);
				// If eviction cannot free enough, the file is refused and nothing already removed
				// is restored.
				if (actualFreedSpace < remainingSpaceRequired)
				{
					return false;
				}
			}

			return true;
		}

		public bool IsOKToLoadFile(DiskCache.CacheEntry cacheEntry, DiskCacheManifest cacheManifest)
		{
			return true;
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Removes cache entries in manifest order until at least the provided amount has been freed.
		/// </summary>
		/// <returns>Number of bytes freed on disk.</returns>
		/// <param name="minimumAmountRequired">Minimum amount of bytes to free on disk if possible.</param>
		/// <param name="cacheManifest">Cache manifest, where we'll determine which files to delete</param>
		/// <param name="cacheCategory">Category whose entries may be removed.</param>
		public long FreeDiskSpace(long minimumAmountRequired, DiskCacheManifest cacheManifest, string cacheCategory)
		{
			// Zero or a negative amount frees nothing.
			if (minimumAmountRequired <= 0)
			{
				return 0;
			}

			// get a copy of the manifest entries so we can remove files while iterating
			List<DiskCache.CacheEntry> cacheEntries = new List<DiskCache.CacheEntry>(cacheManifest.cacheEntryIterator);

			long totalFreedSpace = 0;

			// Walks this category's manifest entries in order.
			foreach (DiskCache.CacheEntry entry in cacheEntries)
			{
				if (entry.cacheCategory != cacheCategory)
				{
					continue;
				}
				// An entry's size is counted as freed once removal is requested.
				totalFreedSpace += entry.size;
				Singleton<DiskCache>.instance.RemoveFileFromCacheByFileName(entry.name);

				// Stops at the first entry that reaches the target, so it may free more than
				// required.
				if (totalFreedSpace >= minimumAmountRequired)
				{
					return totalFreedSpace;
				}
			}

			// we were unable to free up enough space, report what we were able to accomplish
			return totalFreedSpace;
		}

		#endregion
	}

}
