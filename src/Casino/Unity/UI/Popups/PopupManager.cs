using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Wellezo.Core.Util;

namespace Wellezo.Casino.Unity.UI.Popups
{	
	public class PopupManager : Singleton<PopupManager>
	{
		public const string Channel = "PopupManager";

		public const string ErrorPopupMetadataKey = "errorPopup";
		public const string ErrorPopupMetadataValue = "true";

		public delegate void PopupContextChangedHandler(PopupContext oldContext, PopupContext newContext);

		public event PopupContextChangedHandler popupContextChanged;

		private PopupContext internalContext;
		private List<Popup> popupsToTransition;
		private Dictionary<string, List<Popup>> storedPopupsByContext;
		private Dictionary<string, GameObject> popupRegistry; 

		public PopupManager()
		{
			Log.instance.Channel(Channel, "Constructor called");
			// popupsToTransition stays null until the first TransitionPopup, so every use checks
			// for null.
			this.storedPopupsByContext = new Dictionary<string, List<Popup>>();
			this.popupRegistry = new Dictionary<string, GameObject>();
		}

		public PopupContext currentContext
		{ 
			get 
			{
				return this.internalContext;
			}
		}

		/// <summary>
		/// Callback for when the popup context is changed, for example from Shop to BonusGame, and retrieves all active popups
		/// </summary>
		private void RetrievePopupsForCurrentContext()
		{
			if (null == this.popupDisplayer)
			{
				Log.instance.Error("PopupManager.RetrievePoupupsForCurrentContext encountered invalid popup displayer, aborting");
				return;
			}

			if (null == this.internalContext)
			{
				Log.instance.Error("PopupManager.RetrievePoupupsForCurrentContext encountered invalid context, aborting");
				return;
			}

			Log.instance.Channel(Channel, "RetrievePopupsForCurrentContext called, context={0}", this.internalContext.identifier);

			// first retrieve anything we might have recently stored
			if (null != this.storedPopupsByContext && this.storedPopupsByContext.ContainsKey(this.internalContext.identifier))
			{
				// RetrievePopups returns the stored list itself, not a copy, so it is cleared only
				// after the loop has finished.
				foreach (Popup popup in this.RetrievePopups(this.internalContext))
				{
					this.EnqueuePopup(popup);
				}
				this.storedPopupsByContext[this.internalContext.identifier].Clear();
				this.DisplayNextPopup();
			}

			if (null != this.popupsToTransition)
			{
				foreach(Popup popup in this.popupsToTransition)
				{
					// Transitioned popups stayed on screen, so they are recorded as already
					// displaying instead of being enqueued. Callbacks are bound to the new
					// currentContext.
					this.RegisterPopupCallbacks(popup);
					this.popupDisplayer.AddAlreadyDisplayingPopup(popup);
				}
				this.popupsToTransition.Clear();
			}
		}

		private void RegisterPopupCallbacks(Popup popup)
		{
			Log.instance.Channel(Channel, "PopupManager.RegisterPopupCallbacks called");

			// Binds to currentContext, so this must run after internalContext is set. Registering
			// the same popup twice subscribes twice.
			popup.displayed += popupDisplayer.OnPopupDisplayed;
			popup.displayed += currentContext.OnPopupDisplayed;
			popup.dismissed += popupDisplayer.OnPopupDismissed;
			popup.dismissed += currentContext.OnPopupDismissed;
		}

		private void UnRegisterPopupCallbacks(IEnumerable<Popup> popups)
		{
			Log.instance.Channel(Channel, "PopupManager.UnRegisterPopupCallbacks called");

			if (null == popups)
			{
				return;
			}

			foreach (Popup popup in popups)
			{
				// Must run while currentContext is still the context that registered these popups,
				// or the removals will not match.
				popup.displayed -= popupDisplayer.OnPopupDisplayed;
				popup.displayed -= currentContext.OnPopupDisplayed;
				popup.dismissed -= popupDisplayer.OnPopupDismissed;
				popup.dismissed -= currentContext.OnPopupDismissed;
			}
		}

		public PopupDisplayer popupDisplayer { get; set; }

		public bool CanShowPopups()
		{
			// if we don't exist too early for the app then we don't show popups because the app doesn't exist yet!
			return ((null != this.internalContext) && (null != this.popupDisplayer) && (null != CasinoApp.instance.user));
		}

		/// <summary>
		/// Show popup that was previously hidden
		/// </summary>
		/// <param name="popupPrefabName">The name of the popup prefab to show</param>
		public void ShowPopup(string popupPrefabName)
		{
			Log.instance.Channel(Channel, "PopupManager.ShowPopup called with popup name={0}", popupPrefabName);
			if (string.IsNullOrEmpty(popupPrefabName))
			{
				Log.instance.Error("PopupManager.ShowPopup called with invalid popup prefab name, aborting");
				return;
			}
			if (this.popupRegistry.ContainsKey(popupPrefabName) && null != this.popupRegistry[popupPrefabName])
			{
				// Unity's null check treats a destroyed GameObject as null, so a destroyed popup
				// is created again.
				this.popupRegistry[popupPrefabName].GetComponent<Popup>().Display();
			}
			else
			{
				// create new popup
				PopupFactory.instance.CreatePopup(popupPrefabName, delegate(GameObject friendPopup) {
					// The registry is filled only when the factory callback runs.
					this.popupRegistry[popupPrefabName] = friendPopup;
				});

			}
		}

		/// <summary>
		/// Hide popup that is currently being displayed
		/// </summary>
		/// <param name="popupPrefabName">The name of the popup prefab to hide</param>
		public void HidePopup(string popupPrefabName)
		{
			Log.instance.Channel(Channel, "PopupManager.HidePopup called with popup name={0}", popupPrefabName);

			if (string.IsNullOrEmpty(popupPrefabName))
			{
				Log.instance.Error("PopupManager.HidePopup called with invalid popup prefab name, aborting");
				return;
			}

			if (this.popupRegistry.ContainsKey(popupPrefabName) && null != this.popupRegistry[popupPrefabName])
			{
				// Unknown names are ignored.
				this.popupRegistry[popupPrefabName].GetComponent<Popup>().Dismiss();
			}
		}

		/// <summary>
		/// Stores the popups into the current context according to their storage preference
		/// </summary>
		public void StorePopups(params Popup[] popupsToStore)
		{
			Log.instance.Channel(Channel, "PopupManager.StorePopups called");

			if (null == this.currentContext)
			{
				Log.instance.Error("Popup Manager: Trying to store popups with no context. Deleting all popups instead");

				// since we can't store them anywhere, we gotta destroy them
				foreach (Popup popup in popupsToStore)
				{
					if (null != popup)
					{
						popup.Discard();
					}
				}

				return;
			}

			// Popups are keyed by context identifier and appended, so contexts sharing an
			// identifier share storage.
			if (this.storedPopupsByContext.ContainsKey(this.currentContext.identifier))
			{
				this.storedPopupsByContext[this.currentContext.identifier].AddRange(popupsToStore);	
			}
			else
			{
				this.storedPopupsByContext[this.currentContext.identifier] = new List<Popup>(popupsToStore);
			}
		}

		/// <summary>
		/// Retrieves the popups in the specified context.
		/// </summary>
		/// <param name="context">Context.</param>
		public IEnumerable<Popup> RetrievePopups(PopupContext context)
		{
			Log.instance.Channel(Channel, "PopupManager.RetrievePopups called with context={0}", context);

			if (this.storedPopupsByContext.ContainsKey(context.identifier))
			{
				IEnumerable<Popup> _popups = this.storedPopupsByContext[context.identifier];
				return _popups;
			}
			// Callers must handle null. UnRegisterPopupCallbacks does.
			return null;
		}

		/// <summary>
		/// Transitions the popup from the current context to the next context.
		/// </summary>
		public void TransitionPopup(Popup popup)
		{
			if (null == popup)
			{
				Log.instance.Error("PopupManager.TransitionPopup called with invalid popup parameter, aborting");
				return;
			}

			Log.instance.Channel(Channel, "TransitionPopup popup={0}", popup.popupName);
			if (null == this.popupsToTransition)
			{
				this.popupsToTransition = new List<Popup>();
			}
			this.popupsToTransition.Add(popup);
		}

		/// <summary>
		/// Enqueues the popup to be displayed (at the end if it is an immediate popup (aka barrel), and at the beginning (top) if it is a wait popup (aka queue))
		/// </summary>
		public void EnqueuePopup(Popup popup)
		{
			if (null == popup)
			{
				Log.instance.Error("Popup Manager: Cannot queue a null popup");
				return;
			}

			if (null == this.popupDisplayer)
			{
				Log.instance.Error("PopupManager.EnqueuePopup encountered invalid popup displayer, destroying popup={0}", popup.popupName);
				popup.Discard();
				return;
			}

			if (null == this.currentContext)
			{
				Log.instance.Channel(Channel, "PopupManager.EnqueuePopup encountered invalid popup context, destroying popup={0}", popup.popupName);
				popup.Discard();
				return;
			}

			Log.instance.Channel(Channel, "Enqueing popup={0}", popup.popupName);

			// A popup rejected by the context is discarded, not stored.
			if (true == this.currentContext.CanDisplayPopup(popup))
			{
				this.popupDisplayer.EnqueuePopup(popup);
				this.RegisterPopupCallbacks(popup);
			}
			else
			{
				popup.Discard();
			}
		}

		/// <summary>
		/// Displays the next popup in the popup queue, if there is one
		/// </summary>
		public void DisplayNextPopup()
		{
			Log.instance.Channel(Channel, "PopupManager.DisplayNextPopup called");
			if (null != this.currentContext && null != this.popupDisplayer)
			{
				this.popupDisplayer.DisplayNextPopup(this.currentContext);
			}
		}

		/// <summary>
		/// Changes the context. A context is the current scene, shop, freespins etc.. that are used to update the popupdisplyaer
		/// </summary>
		/// <param name="newContext">New context.</param>
		public void ChangeContext(PopupContext newContext)
		{
			PopupContext oldContext = this.internalContext;

			string oldContextName = string.Empty;
			if (null != this.internalContext)
			{
				oldContextName = this.internalContext.identifier;
			}

			string newContextName = string.Empty;
			if (null != newContext)
			{
				newContextName = newContext.identifier;
			}

			Log.instance.Channel(Channel, "ChangeContext internalContext={0} newContext={1}", oldContextName, newContextName);

			// The displayer stores popups while internalContext still holds the old context, so
			// StorePopups files them under it.
			if ((this.internalContext != newContext) && (null != this.popupDisplayer))
			{
				this.popupDisplayer.OnSwitchingContext(this.internalContext, newContext);
			}

			// we can't call SwitchingContext after unregistering, since the popup dismissed callback won't exist
			// so first clean up the context, then unsubscribe context's interested object from popups

			if (null != this.internalContext)
			{
				if (this.storedPopupsByContext.ContainsKey(this.internalContext.identifier))
				{
					// Stored popups are subscribed again when RetrievePopupsForCurrentContext
					// enqueues them.
					this.UnRegisterPopupCallbacks(this.RetrievePopups(this.internalContext));
				}

				if (null != this.popupsToTransition)
				{
					this.UnRegisterPopupCallbacks(this.popupsToTransition);
				}
			}

			// Passing the same context skips the switch, but stored popups are still retrieved and
			// the event still fires.
			this.internalContext = newContext;
			if (null != this.internalContext)
			{
				this.RetrievePopupsForCurrentContext();
			}

			if (null != this.popupContextChanged)
			{
				this.popupContextChanged(oldContext, this.internalContext);
			}
		}
	}
}
