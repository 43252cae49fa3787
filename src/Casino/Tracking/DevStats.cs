/*
 * Holds only the DevStats channel name; the private constructor blocks instances.
 */
namespace Wellezo.Casino.Tracking
{
    public sealed class DevStats
    {
        public const string Channel = "DevStats";
        
        private DevStats()
        {
        }
        
    }
}
