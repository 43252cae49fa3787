/*
 * Toggles the in-game settings panel from a button press and swaps the sprite between its up and
 * down names; Start shows the panel closed.
 */
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.Screens
{
	public class SlotMachineSettingsButton : Behavior {
		
		public UISprite sprite;

		public string upSpriteName;
		public string downSpriteName;

		public GameObject inGameSettings;

		private bool showingMenu;

		void Start () {
			PullUp ();
		}

		private void OnPress(bool isDown) {
			if (this.PressInsideSelf(isDown)) {
				ToggleSettings();
			}
		}

		private void ToggleSettings(){
			// showingMenu starts false, which matches the closed state Start sets with PullUp.
			showingMenu = !showingMenu;
			if(showingMenu){
				PushDown();
			}
			else{
				PullUp();
			}
		}

		private void PushDown(){
			sprite.spriteName = downSpriteName;
			inGameSettings.SetActive(true);
		}

		private void PullUp(){
			sprite.spriteName = upSpriteName;
			inGameSettings.SetActive(false);
		}

	}
}
