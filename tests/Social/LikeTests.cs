using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Unity.Profile;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Social
{
    /// <summary>
    /// J42: the like button of another player's profile.
    /// </summary>
    public class LikeTests : SocialTestBase
    {
        /// <summary>
        /// The button, filled from the profile's snid and uid, likes the player at the server and
        /// unlikes it again.
        /// </summary>
        [Fact]
        public void LikeButtonLikesAndUnlikesThePlayer()
        {
            EnterLobby();
            StandIn.Player bob = NewAccount("Bob");
            LikeButton button = new GameObject("LikeButton").AddComponent<LikeButton>();
            button.UpdateFromDictionary(new CheckableDictionary(new Dictionary<string, object> { { "snid", bob.snid }, { "uid", bob.uidText } }));
            string liked = bob.snid + ":" + bob.uidText;

            button.SendLikeRequest();
            RunFramesUntil(() => myAccount.liked.Contains(liked));

            button.SendUnlikeRequest();
            RunFramesUntil(() => !myAccount.liked.Contains(liked));
        }
    }
}
