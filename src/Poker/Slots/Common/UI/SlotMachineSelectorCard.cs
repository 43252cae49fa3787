/*
 * Holds one room's id and theme on a selector card and, when play is pressed, joins that room
 * through the shared SlotsSession. The session is read in Start. OnPlayPressed stores the room and
 * theme in the session, and the join success handler removes itself and opens the slot machine
 * screen.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker.Slots.Common.Smartfox;
using Wellezo.Poker.Slots.Common.UI.Screens;

namespace Wellezo.Poker.Slots.Common.UI
{
    // Adds a button click handler director to each card instance.
    public class SlotMachineSelectorCard : Behavior
    {
        public string cardName = null;
        public int roomId;
        private SlotsSession slotsSession = null;

        #region MonoBehaviour implementation

        public void Start()
        {
            slotsSession = Singleton<SlotsSession>.instance;

        }

        #endregion

        public virtual void OnPlayPressed()
        {
            slotsSession.joinRoomSuccess += OnJoinRoomSuccess;
            // The theme is stored in the session, and OnJoinRoomSuccess reads it from there when
            // it requests the screen.
            slotsSession.roomId = roomId;
            slotsSession.machineTheme = cardName;
            slotsSession.JoinRoom(slotsSession.roomId);
        }

        public void OnJoinRoomSuccess()
        {
            slotsSession.joinRoomSuccess -= OnJoinRoomSuccess;

            BehaviorSingleton<ScreenManager>.instance.RequestScreenAsync(SlotMachineScreen.Name, SlotMachineScreen.GetScreenNameFromTheme(slotsSession.machineTheme), false);
        }
    }
}
