// Stands in for the social records the game's servers keep of a player: the Facebook friends
// invited through incentivized invites and the invite rewards already claimed.
using System.Collections.Generic;

namespace GameServer
{
    public partial class Player
    {
        public readonly HashSet<string> invitedFacebookIds = new HashSet<string>();
        public readonly HashSet<string> claimedInviteRewards = new HashSet<string>();
    }
}
