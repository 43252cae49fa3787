/*
 * Names the server action that fetches tournament state and the response keys that MttFeature
 * validates and reads from its reply.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Mtt
{
    public class MttRequest : AjaxRequest
    {
        public const string StartTimestampKey = "startTimestamp";
        public const string JoinableTimestampKey = "joinableTimestamp";
        public const string TournamentIdKey = "tournamentId";
        public const string TournamentStateKey = "tournamentState";
        public const string TournamentInfoKey = "infoPage";

        public MttRequest() : base("MultiTableTournament_Get") { }
    }
}
