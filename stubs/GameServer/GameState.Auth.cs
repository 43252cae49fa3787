// Stands in for the account checks the game's servers keep: whether a player confirmed an age, a
// chip-fraud warning to acknowledge, the terms-of-service version accepted, a password that was
// restored by mail, and the client versions that must or may update. The settings come from the
// environment (README) and stay until a test changes them; Reset leaves them as they are.
using System;
using System.Globalization;

namespace GameServer
{
    public partial class Player
    {
        /// <summary>
        /// False until the player picks an age at or above the minimum in the age gate.
        /// </summary>
        public bool ageConfirmed = !GameState.instance.newPlayersAgeUnconfirmed;

        /// <summary>
        /// A chip-fraud warning the player has not acknowledged yet.
        /// </summary>
        public bool chipFraudWarning = GameState.instance.newPlayersWarned;

        public int termsVersionAccepted;

        /// <summary>
        /// The password is the temporary one a restore mailed: the next login asks for a new one.
        /// </summary>
        public bool passwordRestored;
    }

    public partial class GameState
    {
        /// <summary>
        /// STANDIN_AGE_UNCONFIRMED=1: new accounts start with their age unconfirmed (the age gate).
        /// </summary>
        public bool newPlayersAgeUnconfirmed = Setting("STANDIN_AGE_UNCONFIRMED") == "1";

        /// <summary>
        /// STANDIN_CHIP_FRAUD_WARNING=1: new accounts start with a chip-fraud warning.
        /// </summary>
        public bool newPlayersWarned = Setting("STANDIN_CHIP_FRAUD_WARNING") == "1";

        /// <summary>
        /// STANDIN_TERMS_VERSION: the terms of service in force; players who accepted an older
        /// version are asked to accept these (0: none).
        /// </summary>
        public int termsVersion = (int)Version(Setting("STANDIN_TERMS_VERSION"));

        /// <summary>
        /// STANDIN_MIN_VERSION: clients below it must update (hard gate); STANDIN_LATEST_VERSION:
        /// clients below it are told an update is available (soft gate). 0: none.
        /// </summary>
        public float minimumClientVersion = Version(Setting("STANDIN_MIN_VERSION"));
        public float latestClientVersion = Version(Setting("STANDIN_LATEST_VERSION"));

        private static string Setting(string name)
        {
            return Environment.GetEnvironmentVariable(name);
        }

        public static float Version(string text)
        {
            float version;
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out version) ? version : 0f;
        }
    }
}
