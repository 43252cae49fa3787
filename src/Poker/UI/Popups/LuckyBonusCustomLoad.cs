/*
 * Gets the lucky bonus popup ready before it is shown. It requests the LuckyBonus feature and, on
 * the next frame, loads a JSON text asset. A coroutine on the popup manager's current context then
 * waits every frame until both callbacks have fired. It checks the feature, the JSON and the
 * LuckyBonusPopup component, builds a SlotMachineInfo and passes it to the popup's SetupUI. The
 * stored PopupLoaded callback gets false on any failed check, and true once the popup raises its
 * loaded event.
 */
#define CASINO_LOG

using System;
using System.Collections;
using Wellezo.Casino;
using Wellezo.Poker.Features.LuckyBonus;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Poker.Slots.Common.Model;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Unity;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups
{
    public class LuckyBonusCustomLoad : PopupCustomLoad
	{
		/// <summary>
		/// Name of the TextAsset holding the machine JSON; Start asserts it is not empty.
		/// </summary>
		public string luckyBonusJsonAssetName = "LuckyBonusJson";
		
		private LuckyBonusFeature luckyBonusFeature;
		private string luckyBonusJsonString;

		/// <summary>
		/// The coroutine waits on these two gates. Each callback sets its flag even when loading
		/// failed, so the wait always ends and the null checks afterwards decide the outcome.
		/// </summary>
		private bool featureLoaded;
		private bool jsonLoaded;
		
		private PopupLoaded customLoadCompleteCallback;

		public void Start()
		{
			Wellezo.Casino.Unity.Behavior.AssertTrue(!string.IsNullOrEmpty(this.luckyBonusJsonAssetName),
                "this.luckBonusJsonAssetName was null or empty",
                new object[] {"LuckyBonus", "popup"});
		}
		
		public override void DoCustomLoad(GameObject popupInstance, PopupLoaded popupLoaded)
		{
			// Called with success once the popup reports its reels loaded, or with failure when
			// the load below stops early.
			customLoadCompleteCallback = popupLoaded;
			// jsonLoaded is reset inside LoadLuckyBonusJson, not here.
			featureLoaded = false;

			CasinoApp.instance.features.Request<LuckyBonusFeature>("LuckyBonus",
				new FeatureInitializedHandler(this.OnLuckyBonusFeatureLoaded), false);
			
			// Deferred one frame with this as requester, so CancelInvokeByRequester in OnDestroy
			// can drop it if the component goes away first.
			CasinoUtility.InvokeOnNextFrame(this, this.LoadLuckyBonusJson);
			// Runs on the popup manager's current context rather than on this component.
			Singleton<PopupManager>.instance.currentContext.StartCoroutine(this.LoadLuckyBonus(popupInstance));
		}

		private void OnDestroy()
		{
			luckyBonusFeature = null;
			featureLoaded = false;
			luckyBonusJsonString = null;
			jsonLoaded = false;

			// The singletons are checked first because they may already be torn down when this
			// object is destroyed.
			if (Singleton<PopupManager>.IsInstanceValid() && Singleton<PopupManager>.instance.currentContext != null)
			{
				Singleton<PopupManager>.instance.currentContext.StopCoroutine("LoadLuckyBonus");
			}
			if (BehaviorSingleton<AssetManager>.IsInstanceValid())
			{
				BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(this);
			}
			
			CasinoApp.instance.features.RemoveInitializationHandlerForFeature("LuckyBonus",
				new FeatureInitializedHandler(this.OnLuckyBonusFeatureLoaded));
            
			CasinoUtility.CancelInvokeByRequester(this);
			
			CasinoApp.instance.features.RemoveInitializationHandlerForFeature("LuckyBonus",
				new FeatureInitializedHandler(this.OnLuckyBonusFeatureLoaded));
		}
		
		private void OnLuckyBonusFeatureLoaded(Feature feature, string name, bool successful)
		{
			// The successful flag is ignored. A failed or wrong-typed feature becomes null through
			// the cast and is rejected in LoadLuckyBonus.
			this.luckyBonusFeature = feature as LuckyBonusFeature;
			this.featureLoaded = true;
		}
		
		private void LoadLuckyBonusJson()
		{
			this.jsonLoaded = false;
			BehaviorSingleton<AssetManager>.instance.Load<TextAsset>(this, this.luckyBonusJsonAssetName, new AssetManager.AssetLoadHandler(this.OnLuckyBonusJsonLoaded));
		}
		
		private void OnLuckyBonusJsonLoaded(string assetPath, UnityEngine.Object asset) 
		{
			TextAsset luckyBonusJSONTextAsset = asset as TextAsset;
			// A missing or non-text asset leaves the string null, which the IsNullOrEmpty check
			// later treats as failure.
			if (luckyBonusJSONTextAsset != null)
			{
				this.luckyBonusJsonString = luckyBonusJSONTextAsset.text;
			}

			this.jsonLoaded = true;
		}
		
		private IEnumerator LoadLuckyBonus(GameObject popupInstance)
		{
			// Polls once per frame with no timeout.
			while (!this.featureLoaded || !this.jsonLoaded)
			{
				yield return null;
			}

			if (this.luckyBonusFeature == null)
			{
				Singleton<Log>.instance.Warning("LuckyBonusFeature failed to load");
				ReportLoadFailed(popupInstance);
				yield break;
			}
			
			if (string.IsNullOrEmpty(this.luckyBonusJsonString))
			{
				Singleton<Log>.instance.Warning("Lucky bonus being loaded with no data");
				ReportLoadFailed(popupInstance);
				yield break;
			}

			LuckyBonusPopup luckyBonusPopup = popupInstance.GetComponent<LuckyBonusPopup>();
			if (luckyBonusPopup == null)
			{
				Singleton<Log>.instance.Warning("LuckyBonusPopup component could not be found on popup instance");
				ReportLoadFailed(popupInstance);
				yield break;
			}

			JSONDictionary machineInfoDict = new JSONDictionary(luckyBonusJsonString);
			SlotMachineInfo machineInfo = new SlotMachineInfo(machineInfoDict);
			// Subscribes before SetupUI so the event raised when the reels finish loading cannot
			// be missed.
			luckyBonusPopup.luckyBonusPopupLoaded += OnLuckyBonusPopupLoaded;
			luckyBonusPopup.SetupUI(machineInfo, this.luckyBonusFeature);
		}

		private void ReportLoadFailed(GameObject popupInstance)
		{
			if (this.customLoadCompleteCallback != null)
			{
				this.customLoadCompleteCallback(popupInstance, false);
			}
		}

		private void OnLuckyBonusPopupLoaded(LuckyBonusPopup luckyBonus)
		{
			// One-shot: unhooked so a later raise cannot report completion twice.
			luckyBonus.luckyBonusPopupLoaded -= this.OnLuckyBonusPopupLoaded;

			if (this.customLoadCompleteCallback != null)
			{
				this.customLoadCompleteCallback(luckyBonus.gameObject, true);
			}
		}
	}
}
