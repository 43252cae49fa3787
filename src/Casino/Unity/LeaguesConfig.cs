using UnityEngine;

namespace Wellezo.Casino.Unity
{
    /// <summary>
    /// Where the league badges are drawn from, loaded from the LeaguesConfig asset: the prefab of
    /// the badge atlas, and how a badge's sprite name is built from its tier, for example
    /// "gold" + "_" + "2", or "gold" + "_" + "elite" for the elite badge.
    /// </summary>
    public class LeaguesConfig : ScriptableObjectSingleton<LeaguesConfig>
    {
        public string badgeImageAtlas = "LeaguesBadgeAtlas";

        public string tierImageNameSeparater = "_";

        public string eliteImageSuffix = "elite";
    }
}
