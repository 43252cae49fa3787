// Stands in for the social records the game's servers keep of a player: the Facebook friends
// invited through incentivized invites and the invite rewards already claimed, and the players
// who redeemed the player's referral code since the player's last referral grant.
using System.Collections.Generic;

namespace GameServer
{
    public partial class Player
    {
        public readonly HashSet<string> invitedFacebookIds = new HashSet<string>();
        public readonly HashSet<string> claimedInviteRewards = new HashSet<string>();
        public readonly List<string> referralClaimers = new List<string>();
    }
}
