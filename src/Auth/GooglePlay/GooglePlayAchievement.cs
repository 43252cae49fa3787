using Wellezo.Casino;

namespace Wellezo.Auth.GooglePlay
{
    /// <summary>
    /// An achievement the game reports to Google Play Games. Its Play Games id is a setting: the
    /// lever named by leverKey, so each game's ids stay out of the code.
    /// </summary>
    public abstract class GooglePlayAchievement
    {
        protected GooglePlayAchievement(string leverKey)
        {
            this.leverKey = leverKey;
        }

        public string leverKey { get; private set; }

        /// <summary>
        /// Null when the lever is not set.
        /// </summary>
        public string achievementId
        {
            get
            {
                return CasinoApp.instance.levers.Get<string>(leverKey, null);
            }
        }
    }
}
