// Stands in for the game's storage of a player's loyalty, leagues, challenges and tournament
// progress: the little the stand-in's answers need to be computed from.
namespace GameServer.Web
{
    public class EventsPlayer
    {
        /// <summary>
        /// Loyalty points the lobby has shown the player ("+N points").
        /// </summary>
        public long loyaltyPointsSeen;
    }
}
