/*
 * Wraps the server's dictionary of boolean ftue flags and lets callers read or change only the
 * flags that dictionary already holds. The model keeps a reference to the caller's dictionary
 * object, so a change made through setFtueKey is seen by anyone else holding that dictionary.
 * Unknown keys are logged; a read of one returns false and a write to one is ignored.
 */
using Wellezo.Casino;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Challenges.DataModels
{
    //Ftue model, has a structure and methods to access its members
    public class FtueModel
    {
        public const string LobbyAppEntryKey = "lobbyAppEntry";
        public const string LobbyMenuTapChallengeKey = "lobbyMenuTapChallenge";
        public const string LobbyMenuStakesSliderKey = "lobbyMenuStakesSlider";
        public const string TableProgressKey = "tableProgress";
        public const string TableMenuProgressKey = "tableMenuProgress";
        public const string LobbyTicketKey = "lobbyTicket";
        public const string TableTicketKey = "tableTicket";
        public const string LobbyPrizeKey = "lobbyPrize";
        public const string LobbyMenuPrizeKey = "lobbyMenuPrize";
        public const string LobbyMenuPendingTicketsKey = "lobbyMenuPendingTickets";

        private const bool DefaultFtuevalue = false;

        public CheckableDictionary ftueSeenValues;

        public FtueModel(CheckableDictionary ftueData)
        {
            if (ftueData == null)
            {
                Log.instance.Error("ChallengesError: Null ftueData while trying to initialize a new instance of FtueModel in challenges.");
                // Leaves ftueSeenValues null on this path.
                return;
            }
            ftueSeenValues = ftueData;
        }

        public bool getFtueKey(string ftueKey)
        {
            // Presence is checked first, so an absent key is logged instead of being read quietly
            // as false.
            if (ftueSeenValues.Contains(ftueKey))
            {
                return ftueSeenValues.GetBool(ftueKey, DefaultFtuevalue);
            }
            else
            {
                Log.instance.Error("ChallengesError: Trying to get a key that doesn't exist in the ftue model. KeyName={0}", ftueKey);
                return false;
            }
        }

        public void setFtueKey(string ftueKey, bool value)
        {
            // Only keys that already exist are written, so this method cannot add new flags. The
            // new value goes only into the shared dictionary, and nothing is sent to the server
            // here.
            if (ftueSeenValues.Contains(ftueKey))
            {
                ftueSeenValues.AddDataItem(ftueKey, value);
            }
            else
            {
                Log.instance.Error("ChallengesError: Trying to set a key that doesn't exist in the ftue model. KeyName={0} Value={1}", ftueKey, value);
            }
        }
    }
}
