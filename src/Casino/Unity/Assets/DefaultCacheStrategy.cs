/*
 * Registers the manifest strategy as Default; its config is ignored, so the default maximum size
 * applies.
 */
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.Assets
{
    [CacheStrategy(Name)]
    public class DefaultCacheStrategy : AssetManifestCacheStrategy
    {
        public const string Name = "Default";

        public DefaultCacheStrategy(CheckableDictionary config)
        {

        }
    }
}
