namespace Wellezo.Casino.Unity.Assets
{
    /// <summary>
    /// The rules of one DiskCache category: where its files go, whether a file may be stored or
    /// loaded (a strategy may free space or expire entries while deciding), and what to do once a
    /// file was added.
    /// </summary>
    public interface ICacheStrategy
    {
        string targetPath { get; }
        bool IsOKToCacheFile(DiskCache.CacheEntry newEntry, DiskCacheManifest cacheManifest);
        bool IsOKToLoadFile(DiskCache.CacheEntry cacheEntry, DiskCacheManifest cacheManifest);
        void OnFileAdded(DiskCache.CacheEntry newEntry, DiskCacheManifest cacheManifest);
    }
}
