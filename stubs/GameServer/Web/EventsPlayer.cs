// Stands in for the game's storage of a player's loyalty, leagues, challenges and tournament
// progress: the little the stand-in's answers need to be computed from.
using System.Collections.Generic;

namespace GameServer.Web
{
    public class EventsPlayer
    {
        /// <summary>
        /// Loyalty points the lobby has shown the player ("+N points").
        /// </summary>
        public long loyaltyPointsSeen;

        /// <summary>
        /// The round the player has reached in each shootout (by id); 1 until then.
        /// </summary>
        public readonly Dictionary<int, int> shootoutRounds = new Dictionary<int, int>();

        /// <summary>
        /// Progress on each challenge (by id), the challenges whose tickets were collected, the
        /// tickets waiting to be collected and the challenge introductions seen.
        /// </summary>
        public readonly Dictionary<string, long> challengeProgress = new Dictionary<string, long>();
        public readonly HashSet<string> challengesClaimed = new HashSet<string>();
        public int pendingChallengeTickets;
        public readonly HashSet<string> challengeFtueSeen = new HashSet<string>();

        /// <summary>
        /// League career: per league tier (lowest first), the weeks the player finished in it.
        /// </summary>
        public readonly int[] leagueTierWeeks = new int[AjaxService.LeagueTierCount];

        /// <summary>
        /// Mastery points in each competition event (by event id).
        /// </summary>
        public readonly Dictionary<int, long> competitionPoints = new Dictionary<int, long>();

        /// <summary>
        /// League Center (leagues v2): the tier this week, the week's score, whether the player
        /// takes part (opted in), whether the League Center introduction is still to show and
        /// when its boards first went out (its feature loaded).
        /// </summary>
        public int leagueTier;
        public long leagueScore;
        public bool leagueOptedIn = true;
        public bool leagueCenterFtue = true;
        public System.DateTime? leagueBoardsServed;

        /// <summary>
        /// Leagues (v1): whether the player opted out.
        /// </summary>
        public bool leaguesV1OptedOut;

        public int ShootoutRound(int shootoutId)
        {
            int round;
            return shootoutRounds.TryGetValue(shootoutId, out round) ? round : 1;
        }
    }
}
