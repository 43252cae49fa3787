/*
 * Registers an expiring disk-cache strategy under the name in Name, with a fixed maximum size. Its
 * expiration time comes from a lever, and a built-in default is used when the lever has no value.
 */
namespace Wellezo.Casino.Unity.Assets
{
    public class ProfilePictureCacheStrategy : ExpiringCacheStrategy
    {
        private const int CacheMaximumSize = 2097152;

        public static string Name = "PlayerProfilePicture";

        private const long DefaultCacheExpirationTime = 86400;

        private static bool CacheStrategyRegistered = false;

        public ProfilePictureCacheStrategy(double timeBeforeFilesExpire)
            : base(ProfilePictureCacheStrategy.CacheMaximumSize, timeBeforeFilesExpire)
        {
        }

        public static void RegisterCacheStrategy()
        {
            // The static flag is set before the lever is read, so later calls return at once and
            // the strategy is registered at most once.
            if (true != CacheStrategyRegistered)
            {
                CacheStrategyRegistered = true;

                var expirationTime = CasinoApp.instance.levers.Get<long>("feature.UnifiedClient.ProfilePicCacheExpiration", DefaultCacheExpirationTime);
                Singleton<DiskCache>.instance.RegisterCacheStrategy(Name, new ProfilePictureCacheStrategy(expirationTime));
            }
        }
    }
}
