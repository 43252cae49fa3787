/*
 * Lobby card whose play action asks the screen manager to load the slot machine selector screen
 * asynchronously.
 */
namespace Wellezo.Casino.Poker.UI.Screens
{
    using UnityEngine;
    using Wellezo.Casino.Unity;
    using Wellezo.Casino.Unity.UI;
    using Wellezo.Poker.SmartLobby.UI;

    /// <summary>
    /// A Card container.
    /// </summary>
    public class CasinoSlotsCard : SmartLobbyCard
    {
        public GameObject slotsButton;

        /// <summary>
        /// Initial Awake.
        /// </summary>
        private void Awake()
        {
            // Assigned in Awake, which Unity runs before this object's Start and first Update.
            this.cardName = "CasinoSlots";
        }

        protected override void ExecutePlayAction()
        {
            BehaviorSingleton<ScreenManager>.instance
                .RequestScreenAsync("SlotMachineSelectorScreen");
        }
    }
}
