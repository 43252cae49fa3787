/*
 * Opens and closes the settings menu popup from a button press or the device Menu key by going
 * through a named PokerRouter destination. Start registers the destination and OnDestroy removes
 * it. The router calls ShowSettingsMenu, which builds the popup under menuAnchor and keeps its
 * SettingsMenu component, so the next press dismisses that popup instead of opening another.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Poker.UI.Screens
{
	public class SettingsButton : Behavior
	{
		private const string settingsMenuDestination = "SettingsMenu";
		
		public GameObject menuAnchor;
		private Wellezo.Poker.UI.Popups.SettingsMenu settingsMenuPopup;
	
		// Use this for initialization
		public void Start()
		{
			Singleton<PokerRouter>.instance.AddDestination(settingsMenuDestination, ShowSettingsMenu);
		}
		
		public void OnPress( bool isDown )
		{
			if(this.PressInsideSelf(isDown))
			{
				string name = "player";
				string assetKey = null;
				string family = "settings";
				string parentContext = null;
				string gamemode = null;
				string page = null;
				string action = "click";
				bool invalidCall = false;

				// With no active Smartfox session the click is reported as a failed tracking call.
				// Otherwise room id 1 marks the lobby and any other room marks the table.
				if(Singleton<SmartfoxConnectionManager>.instance.activeSession == null)
				{
					invalidCall = true;
				}
				else
				{
					bool atLobby = (Singleton<SmartfoxConnectionManager>.instance.activeSession.roomId == 1);
					parentContext = atLobby ? "lobby" : "table";
				}

				if(invalidCall)
				{
					ZTrackPhpWrapper.FailedToMakeZTrackCall(name, assetKey, family, parentContext,gamemode,page,action);							
				}
				else
				{
					Singleton<ZTrackPhpWrapper>.instance.AppendCounterSample(name, assetKey, family, parentContext, gamemode,page,action);
				}

				OpenSettingsButton();
			}		
		}
		
		public void Update()
		{
			if ( Input.GetKeyDown(KeyCode.Menu) == true )
			{
				OpenSettingsButton();
			}
						
		}
		
		/// <summary>
		/// Works as a toggle: an open menu is dismissed. Otherwise a new menu is requested only
		/// when there is no popup displayer or it has no active popup, so the menu is not opened
		/// over another popup.
		/// </summary>
		private void OpenSettingsButton()
		{
			if(settingsMenuPopup != null )
			{
				settingsMenuPopup.Dismiss();
			}
			else if(Singleton<PopupManager>.instance.popupDisplayer == null
				|| Singleton<PopupManager>.instance.popupDisplayer.GetActivePopup() == null)
			{
				Singleton<PokerRouter>.instance.RequestDestination(settingsMenuDestination);
			}
		}
		
		public void OnDestroy()
		{
			Singleton<PokerRouter>.instance.RemoveDestination(settingsMenuDestination);
		}
		
		public void ShowSettingsMenu( string destinatio, object datan )
		{
			PopupFactory popupFactory = Singleton<PopupFactory>.instance;
			popupFactory.CreatePopup( settingsMenuDestination, delegate(GameObject popupObj) {
				
				GameObject popup = popupObj;
				popup.SetActive(true);
				popup.transform.SetParent(menuAnchor.transform);
				popup.transform.localScale = Vector3.one;
				settingsMenuPopup = popup.GetComponent<Wellezo.Poker.UI.Popups.SettingsMenu>();
			});			
		}
	}
}
