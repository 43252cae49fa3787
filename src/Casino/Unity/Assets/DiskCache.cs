#define CASINO_LOG

using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.Assets
{
	/// <summary>
	/// This class provides basic disk caching functionality for assets.
	/// </summary>
	/// 
	/// <description>
	/// Caching can occur at multiple levels (devices, internet, SOEs)
	/// This class handles device caching.
	/// 
	/// DiskCache stores files generally in the Unity-supplied temporaryCachePath,
	/// and in specific locations based on the cacheStrategy they were assigned.
	/// 
	/// The DiskCacheManifest contains information about which files are in the cache, and
	/// what their attributes are (size, date accessed, etc)
	/// 
	/// - LRU (Least Recently Used): when the limit is reached, the least recently used
	/// files are deleted to make room for a new asset.
	/// 
	/// - Timed expiring: expired files are deleted to make room for a new asset,
	/// and expired files are never loaded.
	/// </description>
	///
	public class DiskCache : Singleton<DiskCache>
	{
		/// <summary>
		/// File name used by the parameterless Initialize(), which places the manifest directly in
		/// Application.temporaryCachePath.
		/// </summary>
		public const string defaultCacheManifestFile = "cacheManifest.bin";

		/// <summary>
		/// A property to return the cachePath, do basic validation
		/// </summary>
		public string cachePath
		{
			// Reading cachePath before any Initialize call runs the default Initialize, so
			// strategy constructors that read it get a root path. The else branch falls back to
			// temporaryCachePath when Initialize was given a null or empty root.
			get
			{
				if (!isInitialized)
				{
					Initialize();
				}
				else if (string.IsNullOrEmpty(internalCachePath))
				{				
					// If there is no internal cache path, we will use the defaul unity asset cache path.
					internalCachePath = Application.temporaryCachePath;
				}
			
				return internalCachePath;
			}
			protected set
			{
				internalCachePath = value;
			}
		}
		private string internalCachePath = null;

		#region Initialization

		/// <summary>
		/// Initialize with the default manifest file inside the temporary cache path.
		/// </summary>
		public void Initialize()
		{
			Initialize(System.IO.Path.Combine(Application.temporaryCachePath, defaultCacheManifestFile));
		}

		/// <summary>
		/// Custom initialization providing our own path, using the default cache path
		/// </summary>
		/// <param name="cacheManifestPath">Cache manifest path.</param>
		public void Initialize(string cacheManifestPath)
		{
			Initialize(cacheManifestPath, Application.temporaryCachePath);
		}

		/// <summary>
		/// Custom initialization: Specify our own root(temp) caching path.
		/// </summary>
		/// <param name="cacheManifestPath">Cache manifest path.</param>
		/// <param name="rootCacheFolder">Root cache folder.</param>
		public void Initialize(string cacheManifestPath, string rootCacheFolder)
		{
			// This assignment goes through the setter, which does not check isInitialized, so
			// Initialize never re-enters itself through the getter.
			cachePath = rootCacheFolder;
			// Constructing the manifest reads its file at once. An unreadable manifest file is
			// deleted and the cache starts with no entries.
			cacheManifest = new DiskCacheManifest(cacheManifestPath);
			
			isInitialized = true;
		}
		private bool isInitialized = false;

		#endregion

		private DiskCacheManifest cacheManifest;
		private Dictionary<string, ICacheStrategy> cacheStrategies;
		private System.Security.Cryptography.MD5 md5Hash;

		public DiskCache()
		{
			cacheStrategies = new Dictionary<string, ICacheStrategy>();
			// One MD5 instance is kept and reused for every path that is hashed.
			md5Hash = System.Security.Cryptography.MD5.Create();
		}

		/// <summary>
		/// Get the full path to a file in the cache, if it is tracked in the manifest
		/// </summary>
		/// <returns>The file cache path. Null if not found</returns>
		/// <param name="path">Path.</param>
		public string GetFileCachePath(string path)
		{
			// This does not ask the strategy, unlike GetFileBytes. An Expiring entry past its
			// expiry still yields a path here.
			if(string.IsNullOrEmpty(path)){
				Log.instance.Error("DiskCache.GetFileCachePath called with invalid path parameter");
				return null;
			}
			
			// The lookup key is the MD5 hex of the whole path string. Two paths that end in the
			// same file name still map to different cache files.
			string fileName = GetCacheFileName(path);
			CacheEntry cacheEntry = cacheManifest.Find(fileName);

			if(cacheEntry == null)
			{
				return null;
			}
			
			string fullFilePath = FullFilePathFromCacheEntry(cacheEntry);

			return fullFilePath;
		}
	
		// Get a byte array from the disk cache
		public byte[] GetFileBytes(string path)
		{
			// Returns null when the path is empty, when it is not in the manifest, when its
			// strategy refuses the load, or when the read fails. With no strategy registered for
			// the entry's category, the load check is skipped.
			if(string.IsNullOrEmpty(path)){
				return null;
			}
			string fileName = GetCacheFileName(path);
			CacheEntry cacheEntry = cacheManifest.Find(fileName);
			if(cacheEntry == null){
				return null;
			}
			ICacheStrategy cacheStrategy =	CacheStrategyForCacheEntry(cacheEntry);
			// With ExpiringCacheStrategy this check also deletes an expired file and its entry, so
			// a read can shrink the cache. Reads never call Touch, so expiry and LRU order follow
			// the last add, not the last read.
			if(cacheStrategy != null && !cacheStrategy.IsOKToLoadFile(cacheEntry, cacheManifest)){
				return null;
			}
			
			string fullFilePath = FullFilePathFromCacheEntry(cacheEntry);
			
			byte[] output = null;
			try
			{
				output = File.ReadAllBytes(fullFilePath);
			}
			catch (IOException e)
			{
				Log.instance.LogException(e, "IOException in DiskCache.GetFileBytes trying to ReadAllBytes on file={0}", 
					fullFilePath, "Cache", "System.IO");
				// Only IOExceptions reach the global handler; other exceptions are just logged and
				// null is returned.
				NotifyIOException(e);
			}
			catch (Exception e)
			{
				Log.instance.LogException(e, "Exception in DiskCache.GetFileBytes trying to ReadAllBytes on file={0}", 
					fullFilePath, "Cache");
			}

			return output;
		}
	
		/// <summary>
		/// Check if a file exists in the disk cache... this isn't a guarantee to be able to read.
		/// </summary>
		/// <returns><c>true</c>, if if exists, <c>false</c> otherwise.</returns>
		/// <param name="path">Path.</param>
		public bool DoesFileExist(string path)
		{
			// This goes through IsOKToLoadFile, so checking an expired Expiring entry removes it.
			string fileName = GetCacheFileName(path);

			return DoesFileExistInternal(fileName);
		}

		protected bool DoesFileExistInternal(string fileName)
		{
			// True means the entry is tracked and its strategy allows loading. The file itself is
			// not looked for on disk.
			if(string.IsNullOrEmpty(fileName)){
				return false;
			}
			
			CacheEntry cacheEntry = cacheManifest.Find(fileName);
			if(cacheEntry == null){
				return false;
			}

			ICacheStrategy cacheStrategy =	CacheStrategyForCacheEntry(cacheEntry);
			if(cacheStrategy != null && !cacheStrategy.IsOKToLoadFile(cacheEntry, cacheManifest)){
				return false;
			}
            
            return true;
		}
		
		/// <summary>
		/// Adds the file to cache. Files that already exist will be overwritten.
		/// </summary>
		/// <returns><c>true</c>, if file to cache was added, <c>false</c> otherwise.</returns>
		/// <param name="path">Unique path to the data, any directories will be stripped away
		/// and replace with the cachePath's unique hash and directories.</param>
		/// <param name="bytes">Bytes to write to the file.</param>
		public bool AddFileToCache(string path, byte[] bytes, string cacheCategory)
		{
			if(string.IsNullOrEmpty(path)){
				return false;
			}

			// Only the MD5 of path becomes the file name. The directory comes from the category
			// strategy's targetPath.
			string fileName = GetCacheFileName(path);
			return AddFileToCache_Internal(fileName, bytes, cacheCategory);
		}

		/// <summary>
		/// If an outside process has written a file to disk, but wants it to be tracked by DiskCache,
		/// they may call this method to move that file to a location which DiskCache manages. It will
		/// be tracked normally from that point forward.
		/// </summary>
		/// <returns><c>true</c>, if file to cache was moved, <c>false</c> otherwise.</returns>
		/// <param name="existingFilePath">Existing file path.</param>
		public bool MoveFileToCache(string existingFilePath, string cacheCategory)
		{
			// An empty category is refused here. A category with no registered strategy is refused
			// later, in AddFileToCacheWithDelegate.
			if(string.IsNullOrEmpty(existingFilePath) || string.IsNullOrEmpty(cacheCategory))
			{
				Log.instance.Error("DiskCache.MoveFileToCache called with invalid parameters, " +
					"existingFilePath={0}, cacheCategory={1}, aborting", existingFilePath, cacheCategory);
				return false;	
			}
			return MoveFileToCache_Internal(existingFilePath, cacheCategory);
		}

		/// <summary>
		/// Removes a file from cache, presumably because the data it contains has become obsolete
		/// for some reason.
		/// </summary>
		/// <param name="path">Path.</param>
		public void RemoveFileFromCache(string path)
		{
			if(string.IsNullOrEmpty(path))
			{
				Log.instance.Error("DiskCache.RemoveFileFromCache called with invalid path parameter, aborting");
				return;
			}
			string fileName = GetCacheFileName(path);
			RemoveFileFromCacheByFileName(fileName);
		}

		/// <summary>
		/// Clear the cache, removes all files from the cache and from the manifest
		/// </summary>
		public void ClearCache()
		{
			ClearCache_Internal();
		}


		/// <summary>
		/// Registers a cache strategy for the given cache category.
		/// </summary>
		/// <param name="cacheCategory">Cache category name.</param>
		/// <param name="cacheStrategy">Cache strategy to use for that category.</param>
		public void RegisterCacheStrategy(string cacheCategory, ICacheStrategy cacheStrategy)
		{
			if(string.IsNullOrEmpty(cacheCategory)){
				Log.instance.Error("DiskCache.RegisterCacheStrategy called with invalid cacheCategory parameter, aborting");
				return;	
			}

			// The first strategy registered for a category is kept. Later registrations for it are
			// ignored with a warning, even with a different strategy.
			if(cacheStrategies.ContainsKey(cacheCategory))
			{
				Log.instance.Warning("DiskCache: Trying to re-add cache strategy={0}", cacheCategory);
				return;
			}
                    
            // A null strategy can be stored. AddFileToCacheWithDelegate then refuses every file
            // for that category.
            cacheStrategies.Add(cacheCategory, cacheStrategy);
		}

        public void RegisterCacheStrategy(string cacheCategory, string cacheStrategyTypeName, CheckableDictionary cacheStrategyParameters)
        {
			if (string.IsNullOrEmpty(cacheCategory) || string.IsNullOrEmpty(cacheStrategyTypeName))
            {
				Log.instance.Error("DiskCache.RegisterCacheStrategy called with invali parameters, cacheCategory={0}, cacheStrategyName={1}", cacheCategory, cacheStrategyTypeName);
                return;
            }

			// When the factory cannot build the named type, the category gets the shared "Default"
			// strategy instead of staying unregistered.
			ICacheStrategy cacheStrategy = cacheStrategyFactory.CreateCacheStrategy(cacheStrategyTypeName, cacheStrategyParameters);
            if (cacheStrategy == null)
            {
                cacheStrategy = fallbackCacheStrategy;
            }
            
            RegisterCacheStrategy(cacheCategory, cacheStrategy);
        }

		public bool IsCacheStrategyRegistered(string cacheCategory)
		{
			if(string.IsNullOrEmpty(cacheCategory)) 
			{
				Log.instance.Error("DiskCache.IsCacheStrategyRegistered called with invalid cacheCategory parameter");
				return false;
			}
			
			return cacheStrategies.ContainsKey(cacheCategory);
		}

		/// <summary>
		/// Invoke a global error handler if it has been set
		/// </summary>
		/// <param name="e">IOException thrown</param>
		public void NotifyIOException(IOException e)
		{
			// The exception text is logged here only when a handler is subscribed.
			if (globalIOExceptionHandler != null)
			{
				Log.instance.Error(e.ToString());
				globalIOExceptionHandler(e);
			}
		}

		#region Caching Strategy
		/// <summary>
		/// Static initializers run in text order. The factory must stay declared above
		/// fallbackCacheStrategy, which is built with it.
		/// </summary>
		private static readonly CacheStrategyFactory cacheStrategyFactory = new CacheStrategyFactory();
		private static readonly ICacheStrategy fallbackCacheStrategy = cacheStrategyFactory.CreateCacheStrategy("Default", new CheckableDictionary());

		/// <summary>
		/// Given a cache entry which exists in the manifest, return a path to the
		/// supplied file name in this cache.
		/// </summary>
		/// <returns>The path from cache entry.</returns>
		/// <param name="cacheEntry">Cache entry.</param>
		public string FullFilePathFromCacheEntry(CacheEntry cacheEntry)
		{
			// Layout is cachePath/targetPath/name. An LRU entry, for example, lands in
			// cachePath/Cache/LRU/ under its 32-character hash.
			ICacheStrategy cacheStrategy = CacheStrategyForCacheEntry(cacheEntry);
			if(cacheStrategy == null){
				return null;
			}
			string cacheEntryDirectory = Path.Combine(cachePath, cacheStrategy.targetPath);
			return Path.Combine(cacheEntryDirectory, cacheEntry.name);
		}

		/// <summary>
		/// Get cache strategy for cache entry... return NULL if invalid.
		/// </summary>
		/// <returns>The strategy for cache entry.</returns>
		/// <param name="cacheEntry">Cache entry.</param>
		protected ICacheStrategy CacheStrategyForCacheEntry(CacheEntry cacheEntry)
		{
			// A null or empty category, or one never registered, gives null. Callers must handle
			// that.
			if(CacheStrategyExists(cacheEntry.cacheCategory)){
				return cacheStrategies[cacheEntry.cacheCategory];
			}
			return null;
		}

		protected bool CacheStrategyExists(string cacheCategory)
		{
			return !string.IsNullOrEmpty(cacheCategory) && cacheStrategies.ContainsKey(cacheCategory);
		}

		#endregion

		#region Internal Methods
		/// <summary>
		/// Internal method for adding a byte array to cache, writing it to disk.
		/// </summary>
		/// <returns><c>true</c>, if file to cache_ internal was added, <c>false</c> otherwise.</returns>
		/// <param name="fileName">MD5 hash from the file path or url.</param>
		/// <param name="bytes">Byte buffer to create CacheEntry for, and to stream to disk.</param>
		protected bool AddFileToCache_Internal(string fileName, byte[] bytes, string cacheCategory)
		{
			// This function is called after we've decided that this file IS in fact OK to add to disk cache...
			System.Action<CacheEntry> cacheEntryAction = delegate(CacheEntry cacheEntry)
			{
				// This runs after the manifest already holds the entry with its new size.
				string fullFilePath = FullFilePathFromCacheEntry(cacheEntry);
				try
				{
					File.WriteAllBytes(fullFilePath, bytes);
				}
				catch (IOException e)
				{
					Log.instance.LogException(e, "DiskCache.AddFileToCache_Internal encountered IOException",
					    "Cache");
					NotifyIOException(e);
				}
				catch (Exception e)
				{
					Log.instance.LogException(e, "DiskCache.AddFileToCache_Internal encountered exception",
					    "Cache");
				}
			};
			
			// bytes.Length is the size charged against the category limit.
			return AddFileToCacheWithDelegate(fileName, cacheCategory, bytes.Length, cacheEntryAction);
		}

		/// <summary>
		/// Internal method for adding a file to the cache via MOVE FILE. Faster if the path is on the same
		/// volume as the target cache path.
		/// </summary>
		/// <returns><c>true</c>, if file to cache was moved, <c>false</c> otherwise.</returns>
		/// <param name="existingFilePath">Existing file path.</param>
		protected bool MoveFileToCache_Internal(string existingFilePath, string cacheCategory)
		{
			if(!File.Exists(existingFilePath))
			{
				return false;
			}

			System.Action<CacheEntry> cacheEntryAction = delegate(CacheEntry cacheEntry)
			{
				string newFilePath = FullFilePathFromCacheEntry(cacheEntry);
				try
				{
					// File.Move throws IOException when newFilePath already exists. That happens
					// when a file of the same name is already tracked in this category.
					File.Move(existingFilePath, newFilePath);
				}
				catch (IOException e)
				{
					Log.instance.LogException(e, "DiskCache.MoveFileToCache_Internal encountered IOException moving file " + 
					"from path={0} to path={1}", existingFilePath, newFilePath, "Cache");

					NotifyIOException(e);
					RemoveFileFromCacheByFileName(cacheEntry.name);
				}
				catch (Exception e)
				{
					Log.instance.LogException(e, "DiskCache.MoveFileToCache_Internal encountered IOException moving file " + 
					"from path={0} to path={1}", existingFilePath, newFilePath, "Cache");
					RemoveFileFromCacheByFileName(cacheEntry.name);
				}
			};
			
			FileInfo fInfo = null;
			try
			{
				fInfo = new FileInfo(existingFilePath);
			}
			catch (Exception e)
			{
				Log.instance.LogException(e, "DiskCache.MoveFileToCache_Internal encountered exception getting file info for file={0}", 
				    existingFilePath, "Cache");
			}
			
			if(fInfo == null)
			{
				return false;
			}
			
			// The existing file's own name becomes the entry name, not an MD5 hash. Lookups by
			// path find it only if that name equals GetCacheFileName's hash.
			return AddFileToCacheWithDelegate(fInfo.Name, cacheCategory, fInfo.Length, cacheEntryAction);
		}
		
		/// <summary>
		/// Post-check of a cache file that allows us to perform actions on the cache file after we've done basic
		/// validation that it should exist on disk (local state in memory is tracking it to be on disk)
		/// 
		/// Mostly gatekeeper functions for cache strategy handling.
		/// Constructing the cacheEntry if it doesn't exist and calling the delegate when appropriate.
		/// </summary>
		/// <returns><c>true</c>, if file to cache with delegate was added, <c>false</c> otherwise.</returns>
		/// <param name="fileName">File name.</param>
		/// <param name="fileSize">File size.</param>
		/// <param name="requestedAction">Requested action.</param>
		protected bool AddFileToCacheWithDelegate(string fileName, string cacheCategory, long fileSize, System.Action<CacheEntry> requestedAction)
		{
			// The category must have been registered first through RegisterCacheStrategy.
			if(!CacheStrategyExists(cacheCategory))
			{
				Log.instance.Warning("DiskCache.AddFileToCacheWithDelegate called with cacheCatory={0} that doesn't exist, returning false", cacheCategory);
				return false;
			}
			
			ICacheStrategy cacheStrategy = cacheStrategies[cacheCategory];
			
			if(cacheStrategy == null)
			{
				Log.instance.Warning("DiskCache.AddFileToCacheWithDelegate encountered invalid cacheStrategy for category={0}, returning false", cacheCategory);				
				return false;
			}
	
			CacheEntry cacheEntry = cacheManifest.Find(fileName);
			if(cacheEntry == null)
			{
				cacheEntry = new CacheEntry(fileName, fileSize, cacheCategory);
				// IsOKToCacheFile may evict other entries to make room. The new entry goes into
				// the manifest only after it is approved.
				if(cacheStrategy.IsOKToCacheFile(cacheEntry, cacheManifest))
				{
					cacheManifest.Add(cacheEntry);
				}
				else
				{
					Log.instance.Warning("DiskCache.AddFileToCacheWithDelegate, not ok to cache file with cacheStrategy for category={0}, returning false", cacheCategory);					
					return false;
				}
			}
			else
			{				
				// Remove must run before the category and size change. It subtracts the old size
				// from the old category's total, and Add then adds the new size to the new
				// category. Changing the fields first would take the wrong amount off the wrong
				// total.
				cacheManifest.Remove(cacheEntry);
				
				// If the entry is on disk, but isn't OK to load ( cacheCategory mismatch ) then we want
				// to log a warning here.
				if(cacheCategory != cacheEntry.cacheCategory)
				{
					Log.instance.Warning("DiskCache. Cache category for file does not match the one on disk. fileName={0}, onDiskCategory={1}, newCategory={2}", fileName, cacheEntry.cacheCategory, cacheCategory);
					
					// Still update the category (may not have been loaded from disk)
					cacheEntry.cacheCategory = cacheCategory; 
				}
				
				// A replacement is not passed to IsOKToCacheFile, so no eviction runs for it.
				cacheEntry.size = fileSize;
				// Touch increments useCount and resets timestamp. That restarts expiry and moves
				// the entry to the newest end of the LRU order.
				cacheEntry.Touch();
				cacheManifest.Add(cacheEntry);
			}
				
			// The manifest file has already been written when the write or move runs.
			requestedAction(cacheEntry);
	
			cacheStrategy.OnFileAdded(cacheEntry, cacheManifest);
			
			// True only if the entry is still tracked and loadable. Whether the write or move
			// succeeded is not checked here.
			return DoesFileExistInternal(fileName);
		}

		public void RemoveFileFromCacheByFileName(string fileName)
		{
			CacheEntry cacheEntry = cacheManifest.Find(fileName);
			
			if(cacheEntry == null){
				Log.instance.Warning("Trying to remove a file from cache that is not found in the cache manifest. fileName={0}", fileName);
				return;
			}
			
			string fullFilePath = FullFilePathFromCacheEntry(cacheEntry);
			
			try
			{
				File.Delete(fullFilePath);
			}
			catch (IOException e)
			{
				Log.instance.LogException(e, "DiskCache.RemoveFileFromCache_Internal encountered IOException deleting file={0}", fullFilePath, "Cache");
				NotifyIOException(e);
			}
			catch (Exception e)
			{
				Log.instance.LogException(e, "DiskCache.RemoveFileFromCache_Internal encountered exception deleting file={0}", fullFilePath, "Cache");
			}

			// The entry leaves the manifest even when the delete failed. A file still on disk is
			// then no longer counted in its category's size.
			cacheManifest.Remove(fileName);
		}

		protected void ClearCache_Internal()
		{
			// Files are deleted inside the loop, but entries are cleared only afterwards. Removing
			// entries while enumerating the list would throw.
			foreach (CacheEntry cacheEntry in cacheManifest.cacheEntryIterator)
			{
				string fullFilePath = FullFilePathFromCacheEntry(cacheEntry);
				try
				{
					File.Delete(fullFilePath);
				}
				catch (IOException e)
				{
					Log.instance.LogException(e, "DiskCache.ClearCache_Internal encountered IOException deleting file={0}", fullFilePath, "Cache");
					NotifyIOException(e);
				}
				catch (Exception e)
				{
					Log.instance.LogException(e, "DiskCache.ClearCache_Internal encountered exception deleting file={0}", fullFilePath, "Cache");
				}
			}
			
			// This clears every entry and category total with a single manifest write.
			cacheManifest.RemoveAllEntries();
		}

		private string GetCacheFileName(string path)
		{
			if(string.IsNullOrEmpty(path))
			{
				Log.instance.Error("DiskCache_Internal.GetCacheFileName called with invalid path");
				return null;
			}
			
			string hash = GetMd5Hash(path);
			// A mismatch is only logged; the hash is still returned and used.
			if(!VerifyMd5Hash(path, hash))
			{
				Log.instance.Error("DiskCache_Internal.GetCacheFileName, failed to verify md5hash={0} for path={1}", hash, path);
			}

			return hash;
		}

		private string GetMd5Hash(string input)
		{
			if(string.IsNullOrEmpty(input))
			{
				Log.instance.Error("DiskCache_Internal.GetMd5Hash called with invalid input parameter, aborting");
				return null;
			}

			if(md5Hash == null)
			{
				Log.instance.Error("DiskCache_Internal.GetMd5Hash encountered invalid md5Hash member, aborting");
				return null;
			}

			// The path is hashed as UTF-8 bytes, so a given path string always yields the same
			// name.
			byte[] hash = md5Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int i = 0; i < hash.Length; i++)
			{
				// "x2" writes two lowercase hex digits per byte, zero-padded, so 10 becomes "0a".
				// The 16-byte MD5 gives a 32-character name.
				sb.Append(hash[i].ToString("x2"));
			}
			
			return sb.ToString();
		}
		
		private bool VerifyMd5Hash(string input, string hash)
		{
			if(string.IsNullOrEmpty(input) || string.IsNullOrEmpty(hash))
			{
				Log.instance.Error("DiskCache_Internal.VerifyMd5Hash called with invalid parameters, input={0}, hash={1}", input, hash);
				return false;
			}

			if(md5Hash == null)
			{
				Log.instance.Error("DiskCache_Internal.GetMd5Hash encountered invalid md5Hash member, aborting");
				return false;
			}
			
			string newHash = GetMd5Hash(input);
			StringComparer comparer = StringComparer.OrdinalIgnoreCase;
			// The comparison ignores case, so uppercase hex would also verify.
			return 0 == comparer.Compare(newHash, hash);
		}

		#endregion
		
		/// <summary>
		/// An entry of the cache manifest describing one cached file.
		/// </summary>
		public class CacheEntry
		{
			/// <summary>
			/// This is the MD5 hex key, and also the file name on disk.
			/// </summary>
			public string name;
			public int useCount ;
			/// <summary>
			/// Seconds since the epoch. Touch refreshes it; expiry and LRU order are both based on
			/// it.
			/// </summary>
			public double timestamp;
			public double creationDate;
			public long size;
			public string cacheCategory; //< Defines the cache strategy for this entry
			
			/// <summary>
			/// Used by the manifest reader, which fills in every field.
			/// </summary>
			public CacheEntry(){}

			public CacheEntry(string name, long size, string cacheCategory)
			{
				this.name = name;
				this.size = size;
				this.cacheCategory = cacheCategory;
				
				// A new entry counts as used once.
				useCount = 1;
				timestamp = CasinoUtility.CurrentEpochTimeSeconds();
				creationDate = CasinoUtility.CurrentEpochTimeSeconds();
			}

			/// <summary>
			/// Update the timestamp and the useCount
			/// </summary>
			public void Touch()
			{
				++useCount;
				timestamp = CasinoUtility.CurrentEpochTimeSeconds();
			}
		};
		
		/// <summary>
		/// Delegate function to handle global IOException events from the cache
		/// </summary>
		public delegate void IOExceptionHandler(IOException e);
		/// <summary>
		/// Static, so one handler list serves every DiskCache instance.
		/// </summary>
		public static event IOExceptionHandler globalIOExceptionHandler;
	}

	[CacheStrategyAttribute(Name)]
	public class ExpiringCacheStrategy : ICacheStrategy
	{
		public const string Name = "Expiring";
		
		/// <summary>
		/// 200 * 1024 * 1024 = 209,715,200 bytes.
		/// </summary>
		private const long DefaultSize = 200 * 1024 * 1024; // 200MB
		/// <summary>
		/// 7 * 24 * 60 * 60 = 604,800 seconds.
		/// </summary>
		private const double DefaultExpiration = 7 * 24 * 60 * 60; // 7 Days
		
		public ExpiringCacheStrategy(long requestedMaximumSize, double timeBeforeFilesExpire)
		{
			maximumSize = requestedMaximumSize;
			this.timeBeforeFilesExpire = timeBeforeFilesExpire;
			
			// Reading cachePath here runs the default Initialize on the DiskCache singleton if it
			// has not run yet.
			string directory = Path.Combine(Singleton<DiskCache>.instance.cachePath, targetPath);
			
			// A failure to create the directory is logged and swallowed. The strategy is still
			// constructed.
			if (!Directory.Exists(directory))
			{
				try		
				{	
					Directory.CreateDirectory(directory);
				}
				catch (IOException e)
				{
					Log.instance.LogException(e, "ExpiringCacheStrategy constructor encountered IOException", "Cache");
					Singleton<DiskCache>.instance.NotifyIOException(e);
				}
				catch (Exception e)
				{
					Log.instance.LogException(e, "ExpiringCacheStrategy constructor encountered exception", "Cache");
				}
			}
		}
		
		public ExpiringCacheStrategy(CheckableDictionary config)
			: this(ValidateAndGetMaximumSize(config), ValidateAndGetExpiration(config))
		{}

		public long maximumSize { get; protected set; } //< Bytes
		public double timeBeforeFilesExpire { get; protected set; } //< In seconds
		
		private static long ValidateAndGetMaximumSize(CheckableDictionary config)
		{
			// A missing maximumSize, or one not stored as a long, falls back to DefaultSize.
			if (!config.Contains("maximumSize") || !config.KeyIsType<long>("maximumSize"))
			{
				Log.instance.Warning("ExpiringCacheStrategy: Config provides no maximum size, config={0}", config);
				return ExpiringCacheStrategy.DefaultSize;
			}
			
			return config.GetLongStrict("maximumSize");
		}
		
		private static double ValidateAndGetExpiration(CheckableDictionary config)
		{
			if(!config.Contains("expiration") || !config.KeyIsType<long>("expiration"))
			{
				Log.instance.Warning("ExpiringCacheStrategy: Config provides no expiration, config={0}", config);
				return ExpiringCacheStrategy.DefaultExpiration;
			}
			
			// The configured expiration is whole seconds, widened to double.
			return config.GetLongStrict("expiration");
		}
		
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
				return "Cache/Expiring";
			}
		}
		
		public bool IsOKToCacheFile(DiskCache.CacheEntry newEntry, DiskCacheManifest cacheManifest)
		{
			// Current total comes from the manifest's running per-category sizes, not from the
			// disk.
			long totalSizeInCacheForThisCategory = cacheManifest.GetSizeOfCategory(newEntry.cacheCategory);
			
			if(totalSizeInCacheForThisCategory + newEntry.size > maximumSize)
			{
				// We need to free up some space for this file.
				long freeSpaceAvailableForThisFile = maximumSize - totalSizeInCacheForThisCategory;
				// With maximumSize 100, total 80 and a new size of 30, available is 20 and 10 must
				// be freed. If the total already exceeds the limit, available is negative and the
				// shortfall grows by the overrun.
				long amountOfFreeSpaceNeeded = newEntry.size - freeSpaceAvailableForThisFile;
				
				long actualAmountFreed = FreeDiskSpace(amountOfFreeSpaceNeeded, cacheManifest, newEntry.cacheCategory);
				
				// Entries freed by a partial attempt stay deleted even when this returns false.
				if(actualAmountFreed < amountOfFreeSpaceNeeded)
				{
					return false;
				}
			}
			
			return true;
		}
		
		public bool IsOKToLoadFile(DiskCache.CacheEntry cacheEntry, DiskCacheManifest cacheManifest)
		{
			double currentEpochTime = CasinoUtility.CurrentEpochTimeSeconds();
			// Expiry counts from the last add or Touch, and the comparison is strict. An expired
			// entry is deleted right here, so a load check changes the cache.
			if(currentEpochTime > cacheEntry.timestamp + timeBeforeFilesExpire)
			{
				// This entry is expired.
				Singleton<DiskCache>.instance.RemoveFileFromCacheByFileName(cacheEntry.name);
				return false;
			}
			
			return true;
		}
		
		public long FreeDiskSpace(long minimumAmountRequired, DiskCacheManifest cacheManifest, string cacheCategory)
		{
			// Zero or a negative amount means nothing needs freeing.
			if(minimumAmountRequired <= 0){
				return 0;
			}
			
			// A copy of the manifest to edit as we mark things to be deleted.
			double currentEpochTime = CasinoUtility.CurrentEpochTimeSeconds();
			IEnumerable<DiskCache.CacheEntry> cacheEntryIterator = cacheManifest.cacheEntryIterator;
			// This copy is needed because RemoveFileFromCacheByFileName removes from the
			// manifest's list. Enumerating the live list during removal would throw.
			List<DiskCache.CacheEntry> tempManifest = new List<DiskCache.CacheEntry>(cacheEntryIterator);
			
			long haveFreed = 0;
			foreach(DiskCache.CacheEntry cacheEntry in tempManifest)
			{
				// Only expired entries are removed. When too few have expired, the caller refuses
				// the new file.
				if(cacheEntry.cacheCategory == cacheCategory && currentEpochTime > cacheEntry.timestamp + timeBeforeFilesExpire)
				{
					// This entry is expired.
					haveFreed += cacheEntry.size;
					// The size counts as freed even if the file delete fails, since the entry
					// still leaves the manifest.
					Singleton<DiskCache>.instance.RemoveFileFromCacheByFileName(cacheEntry.name);
					
					// Stops once enough has been freed, so other expired entries can remain.
					if(haveFreed >= minimumAmountRequired){						
						return haveFreed;	
					}					
				}		
			}
			
			// We didn't free the whole thing (or any of it)
			return haveFreed;
		}
		
		public void OnFileAdded(DiskCache.CacheEntry newEntry, DiskCacheManifest cacheManifest)
		{
		}
		
		private static int CompareCacheEntriesByTimestampAscending(DiskCache.CacheEntry lhs, DiskCache.CacheEntry rhs)
		{
			double score = lhs.timestamp - rhs.timestamp;
			
			if(score == 0.0)
				return 0;
			
			if(score > 0.0)
				return -1;

			return 1;
		}
	}

	public class DiskCacheManifest
	{
		/// <summary>
		/// This exposes the live list. Code that removes entries while iterating must copy it
		/// first, as the strategies do.
		/// </summary>
		public IEnumerable<DiskCache.CacheEntry> cacheEntryIterator { get { return cacheEntries; } }
		public string filePath { get; protected set; }
		/// <summary>
		/// Running byte totals per category, kept in step with cacheEntries by Add, Remove and
		/// ReadCacheManifest.
		/// </summary>
		private Dictionary<string, long> cacheCategorySizes;

		/// <summary>
		/// List of cache entries for this manifest.
		/// </summary>
		private List<DiskCache.CacheEntry> cacheEntries;

		public DiskCacheManifest(string filePath)
		{
			this.filePath = filePath;
			ReadCacheManifest();
		}

		/// <summary>
		/// Get the size of a cache category by string
		/// </summary>
		public long GetSizeOfCategory(string cacheCategory)
		{
			// A category with no entries counts as 0 bytes.
			if (cacheCategorySizes.ContainsKey(cacheCategory))
			{
				return cacheCategorySizes[cacheCategory];
			}
			
			return 0;
		}

		/// <summary>
		/// Find a CacheEntry by name.  Name is an MD5 hash from that path
		/// </summary>
		/// <returns>The find.</returns>
		/// <param name="name">Name.</param>
		public DiskCache.CacheEntry Find(string name)
		{
			// Linear scan with ordinal string equality. Returns null when no entry matches.
			return cacheEntries.Find(
				delegate(DiskCache.CacheEntry cacheEntry)
				{
					return cacheEntry.name == name;
				});
		}
		
		/// <summary>
		/// Add the specified newCacheEntry.
		/// </summary>
		/// <param name="newCacheEntry">New cache entry.</param>
		public void Add(DiskCache.CacheEntry newCacheEntry)
		{
			// If we are already in cache entry, let's remove it's size and then re-add it.
			DiskCache.CacheEntry oldEntry = cacheEntries.Find(
				delegate(DiskCache.CacheEntry cacheEntry)
				{
					return cacheEntry.name == newCacheEntry.name;
				});
			
			// DiskCache removes an existing entry before calling Add, so each name appears once in
			// the list.
			if(oldEntry != null)
			{
				RemoveFileSizeFromCacheCategory(oldEntry.cacheCategory, oldEntry.size);
			}
			
			cacheEntries.Add(newCacheEntry);
			AddFileSizeToCacheCategory(newCacheEntry.cacheCategory, newCacheEntry.size);
			
			// Every change rewrites the whole manifest file.
			WriteCacheManifest();
		}
		
		/// <summary>
		/// Remove the specified name.
		/// </summary>
		/// <param name="name">Name.</param>
		public void Remove(string name)
		{
			DiskCache.CacheEntry cacheEntry = cacheEntries.Find(
				delegate(DiskCache.CacheEntry searchCacheEntry)
				{
					return searchCacheEntry.name == name;
				});
			
			Remove(cacheEntry);
		}
		
		public void Remove(DiskCache.CacheEntry existingCacheEntry)
		{
			// A null entry changes nothing but still rewrites the file.
			if(existingCacheEntry != null)
			{
				RemoveFileSizeFromCacheCategory(existingCacheEntry.cacheCategory, existingCacheEntry.size);
				cacheEntries.Remove(existingCacheEntry);
			}
			WriteCacheManifest();
		}
		
		public void RemoveAllEntries()
		{
			cacheEntries.Clear();
			cacheCategorySizes.Clear();
			WriteCacheManifest();
		}

		/// <summary>
		/// Read the cache manifest file from disk (if it exists)
		/// </summary>
		private void  ReadCacheManifest()
		{
			// The collections are rebuilt before the file check, so a missing file leaves an
			// empty, usable manifest.
			cacheEntries = new List<DiskCache.CacheEntry>(); 
			cacheCategorySizes = new Dictionary<string, long>();
			
			// Manifest doesn't exist, start with an empty one.
			if (!File.Exists(filePath))
			{
				return;
			}

			try
			{
				// File layout is an Int32 entry count, then each entry's fields in Write's order.
				using(BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open)))
				{
					int numberOfCacheEntries = reader.ReadInt32();
					for (int i = 0; i < numberOfCacheEntries; ++i)
					{
						DiskCache.CacheEntry cacheEntry = new DiskCache.CacheEntry();
						Read(reader, ref cacheEntry);
						cacheEntries.Add(cacheEntry);
						
						// If this is a new category, add it, otherwise let's add the size.
						AddFileSizeToCacheCategory(cacheEntry.cacheCategory, cacheEntry.size);
					}
				}
			}
			catch (Exception e)
			{
				Log.instance.LogException(e, "Failed to read cache manifest path={0}", filePath, "Cache");

				// The unreadable file is deleted. The next write recreates it from the in-memory
				// list.
				SafeRemoveManifest();
			}
		}
		
		/// <summary>
		/// Safely delete the manifest file, catch exceptions, try to let it (rewrite itself) 
		/// on next load
		/// </summary>
		private void SafeRemoveManifest()
		{
			try
			{
				File.Delete(filePath);
			}
			catch (Exception e)
			{
				Log.instance.LogException(e, "Unable to safely remove cache manifest path={0}", filePath, "Cache");
			}
		}
		
		/// <summary>
		/// Write the cache manifest to disk
		/// </summary>
		private void WriteCacheManifest()
		{
			try
			{
				// Wipe the old manifest when re-writing... 
				using(BinaryWriter writer = new BinaryWriter(File.Open(filePath, FileMode.Create)))
				{
					// FileMode.Create truncates any old file. If the write fails, the file is
					// deleted rather than left half-written.
					writer.Write(cacheEntries.Count);
					foreach (DiskCache.CacheEntry cacheEntry in cacheEntries)
					{
						Write(writer, cacheEntry);
					}
				}
			}
			catch (Exception e)
			{				
				Log.instance.LogException(e, "Failed to write cache manifest path={0}", filePath);
				
				SafeRemoveManifest();
			}
		}

		/// <summary>
		/// Write the specified cacheEntry.
		/// </summary>
		/// <param name="writer">Writer to write to.</param>
		/// <param name="cacheEntry">Cache entry.</param>
		private void Write(BinaryWriter writer, DiskCache.CacheEntry cacheEntry)
		{			
			// This field order and these types define the file format; Read must match them
			// exactly. BinaryWriter writes each string with a length prefix.
			writer.Write(cacheEntry.name);
			writer.Write(cacheEntry.useCount);
			writer.Write(cacheEntry.timestamp);
			writer.Write(cacheEntry.creationDate);
			writer.Write(cacheEntry.size);
			writer.Write(cacheEntry.cacheCategory);
		}
		
		private void Read(BinaryReader reader, ref DiskCache.CacheEntry cacheEntry)
		{
			// Must mirror Write field for field: string, Int32, double, double, Int64, string.
			cacheEntry.name = reader.ReadString();
			cacheEntry.useCount = reader.ReadInt32();
			cacheEntry.timestamp = reader.ReadDouble();
			cacheEntry.creationDate = reader.ReadDouble();
			cacheEntry.size = reader.ReadInt64();
			cacheEntry.cacheCategory = reader.ReadString();		
		}
		
		private void RemoveFileSizeFromCacheCategory(string cacheCategory, long size)
		{
			if(string.IsNullOrEmpty(cacheCategory)){
				Log.instance.Error("DiskCacheManifest.RemoveFileSizeFromCacheCategory called with invalid cacheCategory parameter, aborting");
				return;
			}
			
			if(cacheCategorySizes.ContainsKey(cacheCategory))
			{
				cacheCategorySizes[cacheCategory] -= size;
				// A negative total is logged and kept, not clamped to zero.
				if(cacheCategorySizes[cacheCategory] < 0){
					Log.instance.Error("DiskCacheManifest.RemoveFileSizeFromCacheCategory found negative value, this.cacheCategorySizes[{0}]={1}", cacheCategory, cacheCategorySizes[cacheCategory]);
				}
			}
		}
		
		private void AddFileSizeToCacheCategory(string cacheCategory, long size)
		{
			// The first size seen for a category creates its total.
			if(cacheCategorySizes.ContainsKey(cacheCategory))
			{
				cacheCategorySizes[cacheCategory] += size;
			}
			else
			{
				cacheCategorySizes.Add(cacheCategory, size);
			}
		}
	};
	
	[CacheStrategyAttribute(Name)]
	public class LRUCacheStrategy : ICacheStrategy
	{
		public const string Name = "LRU";
		
		/// <summary>
		/// 2 * 1024 * 1024 = 2,097,152 bytes.
		/// </summary>
		private const long DefaultSize = 2 * 1024 * 1024; // 2MB
				
	    public LRUCacheStrategy()
			: this(LRUCacheStrategy.DefaultSize)
		{}
		
		public LRUCacheStrategy(long requestedMaximumSize)
		{
			maximumSize = requestedMaximumSize;
			
			// Reading cachePath here runs the default Initialize on the DiskCache singleton if it
			// has not run yet.
			string directory = Path.Combine(Singleton<DiskCache>.instance.cachePath, targetPath);
			if (!Directory.Exists(directory))
			{
				try		
				{	
					Directory.CreateDirectory(directory);
				}
				catch (IOException e)
				{
					Log.instance.LogException(e, "Encountered IOException in LRUCacheStrategy constructor creating file={0}", directory, "Cache", Name);
					Singleton<DiskCache>.instance.NotifyIOException(e);
				}
				catch (Exception e)
				{
					Log.instance.LogException(e, "Encountered exception in LRUCacheStrategy constructor creating file={0}", directory, "Cache", Name);
				}
			}
		}
		
		public LRUCacheStrategy(CheckableDictionary config)
			: this(ValidateAndGetMaximumSize(config))
		{}
		
		public long maximumSize { get; protected set; } //< Bytes
		
		private static long ValidateAndGetMaximumSize(CheckableDictionary config)
		{
			if (!config.Contains("maximumSize") || !config.KeyIsType<long>("maximumSize"))
			{
				Log.instance.Warning("LRUCacheStrategy: Config provides no maximum size, config={0}", config);
				return LRUCacheStrategy.DefaultSize;
			}
			
			return config.GetLongStrict("maximumSize");
		}
		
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
				return "Cache/LRU";
			}
		}
		
		public bool IsOKToCacheFile(DiskCache.CacheEntry newEntry, DiskCacheManifest cacheManifest)
		{
			long totalSizeInCacheForThisCategory = cacheManifest.GetSizeOfCategory(newEntry.cacheCategory);
			
			if(totalSizeInCacheForThisCategory + newEntry.size > maximumSize)
			{
				// We need to free up some space for this file.
				long freeSpaceAvailableForThisFile = maximumSize - totalSizeInCacheForThisCategory;
				// Same arithmetic as the Expiring strategy. A limit of 100, a total of 95 and a
				// new size of 10 means 5 must be freed.
				long amountOfFreeSpaceNeeded = newEntry.size - freeSpaceAvailableForThisFile;
				
				long actualAmountFreed = FreeDiskSpace(amountOfFreeSpaceNeeded, cacheManifest, newEntry.cacheCategory);

				if(actualAmountFreed < amountOfFreeSpaceNeeded)
				{
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// LRU entries never expire, so loading is always allowed.
		/// </summary>
		public bool IsOKToLoadFile(DiskCache.CacheEntry cacheEntry, DiskCacheManifest cacheManifest)
		{
			return true;
		}

		public long FreeDiskSpace(long minimumAmountRequired, DiskCacheManifest cacheManifest, string cacheCategory)
		{
			if (minimumAmountRequired <= 0)
			{
				return 0;
			}
			
			// A copy of the master manifest entries that we can modify as we
			// free items from it.
			IEnumerable<DiskCache.CacheEntry> cacheEntryIterator = cacheManifest.cacheEntryIterator;
			// This copy is required because eviction removes from the manifest's list. It is then
			// sorted so that the smallest, oldest timestamp comes first.
			List<DiskCache.CacheEntry> cacheManifestCopy = new List<DiskCache.CacheEntry>(cacheEntryIterator);
			
			// Sort manifest by timestamp, the oldest timestamp is index 0
			cacheManifestCopy.Sort(CompareCacheEntriesByTimestampAscending);
			
			long haveFreed = 0;
			// Evicts oldest first until enough is freed. Each whole file counts, so more than
			// required may be released.
			foreach(DiskCache.CacheEntry cacheEntry in cacheManifestCopy)
			{
				if(cacheEntry.cacheCategory != cacheCategory){
					continue;
				}
				// Remove a file
				haveFreed += cacheEntry.size;
				Singleton<DiskCache>.instance.RemoveFileFromCacheByFileName(cacheEntry.name);
				
				// Try again to find free space.
				if(haveFreed >= minimumAmountRequired){						
					return haveFreed;	
				}

			}
			
			// We didn't free the whole thing (or any of it)
			return haveFreed;
		}
		
		public void OnFileAdded(DiskCache.CacheEntry newEntry, DiskCacheManifest cacheManifest)
		{
		}
		
		private static int CompareCacheEntriesByTimestampAscending(DiskCache.CacheEntry lhs, DiskCache.CacheEntry rhs)
		{
			// A lhs older than rhs gives a negative score and sorts first. Comparing the double
			// difference avoids casting timestamps to int.
			double score = lhs.timestamp - rhs.timestamp;
			
			if(score == 0.0)
				return 0;
			
			if(score > 0.0)
				return 1;

			return -1;
		}
	}
}
