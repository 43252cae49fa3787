/*
 * Decides whether server-supplied localization text is laid over the client's baked texts, and
 * caches that text in LocalStorage across sessions. SetLocOverride is the entry point. It compares
 * the override path from the dictionary with the cached URL. If they differ, or if
 * GetCachedLocDataForCurrentVersionAndLanguage finds nothing usable, it clears the cache and
 * starts a download. OverrideLocCallback then writes the URL, text, version constant and current
 * language together before applying the bytes. Any missing or disabled override clears all four
 * storage keys and reloads the stored language.
 */
using System;
using System.Text;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.Auth;
using Wellezo.Zdk;

[CasinoFeature("feature.UnifiedClient.OverrideLocFeature")]
public class OverrideLocFeature : InstantFeature
{
        /**
         * feature name % feature channel
         */
        public const string Name = "feature.UnifiedClient.OverrideLocFeature";
        /// <summary>
        /// Public key name for the override data. It is the same string as the private storage key
        /// for the cached text.
        /// </summary>
        public const string AjaxResponseLocOverrideDataKey = "locOverrideData";

        /**
         * Ajax data keys
         */
        private const string AjaxResponseLocOverrideShouldOverrideKey = "so";
        /// <summary>
        /// Field in the ajax dictionary that holds the override file path. That path is both the
        /// download URL and the cache identity.
        /// </summary>
        private const string AjaxResponseLocOverrideFilePathKey = "olfp";
        /// <summary>
        /// These four storage keys are written together by OverrideLocCallback and deleted together
        /// by DeleteCachedData.
        /// </summary>
        private const string LocalStorageLocOverrideUrl = "locOverrideUrl";
        private const string LocalStorageLocOverrideVersionNum = "locOverrideVersionNum";
        private const string LocalStorageLocOverrideLanguage = "locOverrideLanguage";
        private const string LocalStorageLocOverrideData = "locOverrideData";
        /// <summary>
        /// Prepended to error and warning logs so that failures of this feature can be found in one
        /// place.
        /// </summary>
        private const string ErrorPrefix = "OverrideLocError:";

        public const string FeatureChannelName = "LocOverrideChannel";

        protected override void Dispose(bool disposing)
        {
            // Drops any AssetManager request handlers registered for this object, which includes
            // the download started in SetLocOverride.
            AssetManager.instance.RemoveRequestHandlersForObject(this);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Outcomes: no dictionary, override off or an empty path clear the cache and reload the
        /// baked loc. Unusable storage changes nothing. A new path clears the cache and downloads,
        /// and a matching path applies the cache.
        /// </summary>
        public void SetLocOverride(CheckableDictionary locOverrideDictionary)
        {
            // Check if the dictionary exists, good failure
            if (locOverrideDictionary == null)
            {
                Log.instance.Channel(FeatureChannelName, "Loc override dictionary is null in SetLocOverride.");
                DeleteCacheAndLoadBakedClientLoc();
                return;
            }

            // Override is false, good failure
            var shouldOverrideLoc = locOverrideDictionary.GetBool(AjaxResponseLocOverrideShouldOverrideKey);
            if (!shouldOverrideLoc)
            {
                Log.instance.Channel(FeatureChannelName, "Should override key is false in SetLocOverride.");
                DeleteCacheAndLoadBakedClientLoc();
                return;
            }

            // Local storage is not valid, return
            if (!LocalStorage.IsInstanceValid())
            {
                Log.instance.Channel(FeatureChannelName, "LocalStorage instance is not valid in SetLocOverride.");
                // Unusable storage returns without clearing anything or reloading, so whatever
                // localization is loaded stays in place.
                return;
            }

            // retrieve the cached path, if it does not exist, return a blank string
            var cachedFilePath = string.Empty;
            // When no URL is cached, the empty string can never equal a non-empty override path,
            // so a download is forced.
            if (LocalStorage.instance.HasKey(LocalStorageLocOverrideUrl))
            {
                cachedFilePath = LocalStorage.instance.GetString(LocalStorageLocOverrideUrl);
                Log.instance.Channel(FeatureChannelName, "LocalStorage has the given cached file path={0} in SetLocOverride.", cachedFilePath);
            }

            // retrieve the override path
            var overrideFilePath = locOverrideDictionary.GetString(AjaxResponseLocOverrideFilePathKey, string.Empty);
            // This check runs after the cached path is read. An empty override path still wipes
            // the cache instead of keeping it.
            if (string.IsNullOrEmpty(overrideFilePath))
            {
                Log.instance.Channel(FeatureChannelName, "Override path is empty in SetLocOverride.");
                DeleteCacheAndLoadBakedClientLoc();
                return;
            }

            // the paths are different, we must redownload the file from the CDN
            // version number is different, this is a client update
            // delete the cached data, load the baked client loc data, request overridden data from CDN
            if (!cachedFilePath.Equals(overrideFilePath) || GetCachedLocDataForCurrentVersionAndLanguage().Length == 0)
            {
                Log.instance.Channel(FeatureChannelName, "OverridePath={0} is different from cachedPath={1} in SetLocOverride. Calling load asset from URL with new path.", overrideFilePath, cachedFilePath);
                // The old cache is cleared before the request, so a failed download cannot leave
                // stale text paired with the new path.
                DeleteCachedData();
                // OverrideLocCallback receives the result later, with overrideFilePath as its
                // assetPath.
                AssetManager.instance.LoadAssetFromUrl(this, overrideFilePath, OverrideLocCallback);
                return;
            }

            // Same URL: the cached file of an earlier start is laid over the baked texts again.
            Log.instance.Channel(FeatureChannelName, "CachedFilePath is the same as pre auth OverridePath={0} in SetLocOverride.", overrideFilePath);
            // The cached string is read and re-encoded as UTF-8 before it is applied.
            Wellezo.Casino.Localization.Manager.instance.OverrideLocalizationTableFromBytes(GetCachedLocDataForCurrentVersionAndLanguage());
        }

        public void OverrideLocCallback(string assetPath, object response)
        {
            Log.instance.Channel(FeatureChannelName, "Inside OverrideLocCallback with assetPath={0}", assetPath);
            // Check for null response
            var webResponse = response as IWebResponse;
            // A missing response or missing body is treated like a disabled override: the cache is
            // wiped and the baked texts are reloaded.
            if (webResponse == null || webResponse.Bytes == null)
            {
                Log.instance.Error("{0} Null web response for textAssetPath={1}. Loc will not be overriden", ErrorPrefix, assetPath);
                DeleteCacheAndLoadBakedClientLoc();
                return;
            }

            if (!LocalStorage.IsInstanceValid())
            {
                Log.instance.Error("{0} In OverrideLocCallback, LocalStorage instance was invalid. Loc will not be overriden. AssetPath={1}", ErrorPrefix, assetPath);
                // Nothing is cached or applied in this case, so the downloaded file is discarded.
                return;
            }

            LocalStorage.instance.SetString(LocalStorageLocOverrideUrl, assetPath);
            // The text form is stored because storage holds strings, while the bytes are what gets
            // applied below.
            LocalStorage.instance.SetString(LocalStorageLocOverrideData, webResponse.Text);
            // This constant must match the one compared in
            // GetCachedLocDataForCurrentVersionAndLanguage. If they differ, every cached file is
            // ignored.
            LocalStorage.instance.SetFloat(LocalStorageLocOverrideVersionNum, 21.26f);
            // Records the language active when the file arrived, so the cache is used only while
            // that language stays current.
            LocalStorage.instance.SetString(LocalStorageLocOverrideLanguage, Wellezo.Casino.Localization.Manager.instance.currentLanguage);
            Log.instance.Channel(FeatureChannelName, "Saving server loc file with path={0} in OverrideLocCallback.", assetPath);

            // The override is applied only after all four keys are saved, so a later start can
            // reuse the same data.
            Wellezo.Casino.Localization.Manager.instance.OverrideLocalizationTableFromBytes(webResponse.Bytes);
        }

        /// <summary>
        /// Gets the cached loc data for current version number and language as bytes
        /// </summary>
        /// <returns>bytes containing loc data, empty array if no data present</returns>
        public byte[] GetCachedLocDataForCurrentVersionAndLanguage()
        {
            // Each failure path returns an empty array rather than null, and callers test Length
            // == 0.
            if (!LocalStorage.IsInstanceValid())
            {
                Log.instance.Warning("{0} In GetCachedLocDataForCurrentVersion, LocalStorage instance was invalid. Loc will not be overriden.  Loading Loc from baked file instead.", ErrorPrefix);
                return new byte[0];
            }

            var cachedFilePath = string.Empty;
            if(LocalStorage.instance.HasKey(LocalStorageLocOverrideUrl))
            {
                cachedFilePath = LocalStorage.instance.GetString(LocalStorageLocOverrideUrl);
            }

            // A missing version key leaves 0f, which never equals 21.26f, so an incomplete cache
            // is rejected.
            var cachedVersionNumber = 0f;
            if (LocalStorage.instance.HasKey(LocalStorageLocOverrideVersionNum))
            {
                cachedVersionNumber = LocalStorage.instance.GetFloat(LocalStorageLocOverrideVersionNum);
            }

            var cachedLanguage = string.Empty;
            if(LocalStorage.instance.HasKey(LocalStorageLocOverrideLanguage))
            {
                cachedLanguage = LocalStorage.instance.GetString(LocalStorageLocOverrideLanguage);
            }

            var currentLanguage = Wellezo.Casino.Localization.Manager.instance.currentLanguage;

            Log.instance.Channel(FeatureChannelName, "Cahced file path is={0}. Cached version number is={1}. Current version number is={2}. CachedLanguage is={3}. Current language is={4}", cachedFilePath, cachedVersionNumber, 21.26f, cachedLanguage, currentLanguage);

            // Versions are not the same, exit early
            if (!cachedVersionNumber.Equals(21.26f) || !cachedLanguage.Equals(currentLanguage) || cachedFilePath == string.Empty)
            {
                Log.instance.Channel(FeatureChannelName, "Returning empty byte array in GetCachedLocDataForCurrentVersionAndLanguage.");
                return new byte[0];
            }

            // The metadata keys can pass while the text itself is missing. That case is logged as
            // an error and treated as no cache.
            if (!LocalStorage.instance.HasKey(LocalStorageLocOverrideData))
            {
                Log.instance.Error("{0} Attempted to read cachedFilePath={1}, but no loc override data was present.", ErrorPrefix, cachedFilePath);
                return new byte[0];
            }

            var cachedLocOverrideData = LocalStorage.instance.GetString(LocalStorageLocOverrideData);
            Log.instance.Channel(FeatureChannelName, "Found cached loc data for the current version number in GetCachedLocDataForCurrentVersion.");
            // Reverses the Text stored in OverrideLocCallback into bytes for
            // OverrideLocalizationTableFromBytes.
            var locBytes = Encoding.UTF8.GetBytes(cachedLocOverrideData);
            return locBytes;
        }

        private void DeleteCacheAndLoadBakedClientLoc()
        {
            Log.instance.Channel(FeatureChannelName, "Inside DeleteCacheAndLoadBakedClientLoc.");

            // delete cache, load loc from baked file
            DeleteCachedData();
            // The cache is deleted first, so a reload cannot pick up the old override.
            LoadLocFromClient();
        }

        private void DeleteCachedData()
        {
            // With unusable storage the keys are simply left in place.
            if (!LocalStorage.IsInstanceValid())
            {
                return;
            }

            LocalStorage.instance.DeleteKey(LocalStorageLocOverrideData);
            LocalStorage.instance.DeleteKey(LocalStorageLocOverrideVersionNum);
            LocalStorage.instance.DeleteKey(LocalStorageLocOverrideLanguage);
            LocalStorage.instance.DeleteKey(LocalStorageLocOverrideUrl);
        }

        /// <summary>
        /// Public, so the baked texts can be restored from outside this class. It delegates
        /// entirely to ReloadStoredLanguage.
        /// </summary>
        public void LoadLocFromClient()
        {
            Log.instance.Channel(FeatureChannelName, "Loading baked client loc");
            Wellezo.Casino.Localization.Manager.instance.ReloadStoredLanguage();
        }
    }
