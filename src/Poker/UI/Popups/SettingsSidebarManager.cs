/*
 * Runs the settings sidebar: a main panel plus five sub-panels that slide in over it and back out.
 * Each On...Opened handler records which sub-panel and animation are current, then calls
 * OpenSubPanel. The back button closes the current sub-panel or, when the main panel is current,
 * closes and dismisses the whole settings popup. currentPanel and currentPanelAnimation are the
 * shared state: the open handlers set them, ClosePanel and CloseSubPanel read them, and they
 * return to the main panel only after a short coroutine delay.
 */
using System.Collections;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups
{
	public class SettingsSidebarManager : Wellezo.Casino.Unity.Behavior
	{
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private SettingsMenu settingsMenuPopup = null;
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private GameObject mainPanel = null;
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private GameObject accountPanel = null;
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private GameObject hsmPanel = null;
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private GameObject customerSupportPanel = null;
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private GameObject handRankPanel = null;
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private GameObject legalPanel = null;
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private Animation settingsMenuAnimation = null;
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private Animation mainPanelAnimation = null;

		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private Animation accountPanelAnimation = null;
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private Animation hsmPanelAnimation = null;
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private Animation customerSupportPanelAnimation = null;
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private Animation handRankPanelAnimation = null;
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private Animation legalPanelAnimation = null;
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private string settingsOpenedAnim = "Settings_in";
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private string settingsClosedAnim = "settings_out";
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private string subpanelOpenedAnim = "SubpanelSlideLeft";
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private string subpanelClosedAnim = "SubpanelSlideRight";
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private string mainPanelOpenedAnim = "SlideRight";
		
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private string mainPanelClosedAnim = "SlideLeft";
		
		/// <summary>
		/// Until this delay passes, currentPanel still names the closing sub-panel, so ClosePanel
		/// treats the current panel as a sub-panel rather than the main panel.
		/// </summary>
		[UnityEngine.SerializeField]
		[Wellezo.Casino.RequireField]
		private float subPanelClosedAnimWaitTime = 0.1f;
		
		/// <summary>
		/// The panel the back button acts on. When it is the main panel, the next back press closes
		/// settings.
		/// </summary>
		private GameObject currentPanel;
		/// <summary>
		/// The animation of currentPanel while that is a sub-panel. It is null while the main panel
		/// is current.
		/// </summary>
		private Animation currentPanelAnimation;
		
		private void Start()
		{
			// Only the sub-panels are hidden, so the sidebar opens on the main panel.
			DeactivateAllSubPanels();
			this.settingsMenuAnimation.Play(this.settingsOpenedAnim);
			this.currentPanel = this.mainPanel;
		}
		
		private void DeactivateAllSubPanels()
		{
			this.accountPanel.SetActive(false);
			this.hsmPanel.SetActive(false);
			this.customerSupportPanel.SetActive(false);
			this.handRankPanel.SetActive(false);
			this.legalPanel.SetActive(false);
		}
		
		/// <summary>
		/// currentPanel and currentPanelAnimation must already be set, which each On...Opened
		/// handler does first.
		/// </summary>
		private void OpenSubPanel()
		{
			this.mainPanelAnimation.Play(this.mainPanelClosedAnim);
			this.currentPanel.SetActive(true);
			this.currentPanelAnimation.Play(this.subpanelOpenedAnim);
			//The default panel displays behind subpanels, so we should deactivate it
			this.mainPanel.SetActive(false);
		}
		
		private void ClosePanel()
		{
			if (this.currentPanel == this.mainPanel)
			{
				CloseSettings();
			}
			else
			{
				CloseSubPanel();
			}
		}
		
		private void CloseSettings()
		{
			this.settingsMenuAnimation.Play(this.settingsClosedAnim);
			this.settingsMenuPopup.Dismiss();
		}

		/// <summary>
		/// The main panel is reactivated before it slides back in, since OpenSubPanel deactivated
		/// it. The sub-panel is only animated out here, not deactivated.
		/// </summary>
		private void CloseSubPanel()
		{
			this.mainPanel.SetActive(true);
			this.mainPanelAnimation.Play(this.mainPanelOpenedAnim);
			this.currentPanelAnimation.Play(this.subpanelClosedAnim);
			StartCoroutine(WaitAfterSubPanelClosedAnimation());
		}

		/// <summary>
		/// Resets the shared state after the delay so that the next back press closes settings
		/// instead of the sub-panel.
		/// </summary>
		private IEnumerator WaitAfterSubPanelClosedAnimation()
		{
			yield return new WaitForSeconds(this.subPanelClosedAnimWaitTime);
			this.currentPanel = this.mainPanel;
			this.currentPanelAnimation = null;
		}

		public void OnAccountPanelOpened()
		{
			this.currentPanel = this.accountPanel;
			this.currentPanelAnimation = this.accountPanelAnimation;
			OpenSubPanel();
		}

		public void OnHandStrengthMeterPanelOpened()
		{
			this.currentPanel = this.hsmPanel;
			this.currentPanelAnimation = this.hsmPanelAnimation;
			OpenSubPanel();
		}

		public void OnCustomerSupportPanelOpened()
		{
			this.currentPanel = this.customerSupportPanel;
			this.currentPanelAnimation = this.customerSupportPanelAnimation;
			OpenSubPanel();
		}

		public void OnHandRankPanelOpened()
		{
			this.currentPanel = this.handRankPanel;
			this.currentPanelAnimation = this.handRankPanelAnimation;
			OpenSubPanel();
		}

		public void OnLegalPanelOpened()
		{
			this.currentPanel = this.legalPanel;
			this.currentPanelAnimation = this.legalPanelAnimation;
			OpenSubPanel();
		}

		public void OnBackButtonPressed()
		{
			ClosePanel();
		}
	}
}
