/*
 * Prepares the lucky bonus popup before it is shown. DoCustomLoad keeps the completion callback,
 * requests LuckyBonusFeature, queues the JSON text asset load for the next frame and starts
 * LoadLuckyBonus. That coroutine polls every frame until both load flags are set. It then checks
 * the cached feature, the JSON text and the popup's view, content and stat tracker components,
 * builds a SlotMachineInfo from the JSON and passes it to the view's Setup. Success is reported
 * when the view raises luckyBonusPopupLoaded; OnDestroy clears state, removes asset handlers and
 * pending invokes, and cancels the feature request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Poker.Features.LuckyBonus;
using Wellezo.Poker.Slots.Common.Model;

namespace Wellezo.Poker.UI.Popups.LuckyBonus
{
    public class LuckyBonusCustomLoad : PopupCustomLoad
    {
        public string luckyBonusJsonAssetName = "LuckyBonusJson";

        private string luckyBonusJsonString;
        private bool featureLoaded;
        private bool jsonLoaded;
        /// <summary>
        /// Starts as a no-op cancelable, so OnDestroy can cancel it even if DoCustomLoad never ran.
        /// </summary>
        private ICancelable luckyBonusFeatureRequest = EmptyCancelable.Instance;
        private PopupCustomLoad.PopupLoaded customLoadCompleteCallback;

        public void Start()
        {
            Wellezo.Casino.Unity.Behavior.AssertTrue(!string.IsNullOrEmpty(luckyBonusJsonAssetName),
                       "this.luckBonusJsonAssetName was null or empty",
                       "LuckyBonus", "popup");
        }

        public override void DoCustomLoad(GameObject popupInstance, PopupCustomLoad.PopupLoaded popupLoaded)
        {
            customLoadCompleteCallback = popupLoaded;
            featureLoaded = false;
            luckyBonusFeatureRequest = CasinoApp.instance.features.Request<LuckyBonusFeature>(OnLuckyBonusFeatureLoaded, false);

            //Load lucky bonus json file as text
            CasinoUtility.InvokeOnNextFrame(this, LoadLuckyBonusJson);

            // The coroutine runs on the popup manager's current context, not on this component.
            PopupManager.instance.currentContext.StartCoroutine(LoadLuckyBonus(popupInstance));
        }

        private void OnDestroy()
        {
            featureLoaded = false;
            luckyBonusJsonString = null;
            jsonLoaded = false;

            if(PopupManager.instance.currentContext != null)
            {
                PopupManager.instance.currentContext.StopCoroutine("LoadLuckyBonus");
            }

            //unregister for events to avoid dangling pointers
            if(AssetManager.IsInstanceValid() == true)
            {
                AssetManager.instance.RemoveRequestHandlersForObject(this);
            }
            CasinoUtility.CancelInvokeByRequester(this);
            luckyBonusFeatureRequest.Cancel();
        }

        private void OnLuckyBonusFeatureLoaded(LuckyBonusFeature luckyBonusFeature)
        {
            // The loaded instance is not kept; LoadLuckyBonus reads the cached feature and treats
            // null as failure.
            featureLoaded = true;
        }

        private void LoadLuckyBonusJson()
        {
            jsonLoaded = false;
            AssetManager.instance.Load<TextAsset>(this, luckyBonusJsonAssetName, OnLuckyBonusJsonLoaded);
        }

        private void OnLuckyBonusJsonLoaded(string assetPath, UnityEngine.Object asset)
        {
            TextAsset luckyBonusTextAsset = asset as TextAsset;
            if(luckyBonusTextAsset != null)
            {
                // jsonLoaded is set even when the asset is missing or not text, so the wait ends
                // and the empty-string check reports failure.
                luckyBonusJsonString = luckyBonusTextAsset.text;
            }
            jsonLoaded = true;
        }

        private IEnumerator LoadLuckyBonus(GameObject popupInstance)
        {
            //Wait until lucky bonus feature is loaded and json has been loaded
            while(featureLoaded == false || jsonLoaded == false)
            {
                yield return null;
            }

            LuckyBonusFeature luckyBonusFeature = PokerApp.instance.features.GetCached<LuckyBonusFeature>();
            if(luckyBonusFeature == null)
            {
                Singleton<Log>.instance.Warning("LuckyBonusCustomLoad.LoadLuckyBonus - Lucky bonus feature failed to load.");
                // Each early exit below reports failure through customLoadCompleteCallback;
                // OnLuckyBonusPopupLoaded reports success.
                ReportLoadFailed(popupInstance);
                yield break;
            }

            if(string.IsNullOrEmpty(luckyBonusJsonString))
            {
                Singleton<Log>.instance.Warning("LuckyBonusCustomLoad.LoadLuckyBonus - Lucky bonus popup is being loaded with no data.");
                ReportLoadFailed(popupInstance);
                yield break;
            }

            LuckyBonusView luckyBonusPopup = popupInstance.GetComponent<LuckyBonusView>();
            if(luckyBonusPopup == null)
            {
                Singleton<Log>.instance.Warning("LuckyBonusCustomLoad.LoadLuckyBonus - The LuckyBonusPopup script component could not be found on popup instance.");
                ReportLoadFailed(popupInstance);
                yield break;
            }

            ILuckyBonusPopupContent popupContent = popupInstance.GetComponent<ILuckyBonusPopupContent>();
            if(popupContent == null)
            {
                Singleton<Log>.instance.Error("LuckyBonusCustomLoad.LoadLuckyBonus - The ILuckyBonusPopupContent script component could not be found on popup instance.");
                ReportLoadFailed(popupInstance);
                yield break;
            }

            ILuckyBonusStatTracker statTracker = popupInstance.GetComponent<ILuckyBonusStatTracker>();
            if(statTracker == null)
            {
                Singleton<Log>.instance.Error("ILuckyBonusStatTracker component could not be found on popup instance.");
                ReportLoadFailed(popupInstance);
                yield break;
            }

            // The handler is attached before Setup, so a load event raised during Setup is still
            // caught.
            JSONDictionary jsonData = new JSONDictionary(luckyBonusJsonString);
            SlotMachineInfo info = new SlotMachineInfo(jsonData);
            luckyBonusPopup.luckyBonusPopupLoaded += OnLuckyBonusPopupLoaded;
            luckyBonusPopup.Setup(info, popupContent, statTracker);
        }

        private void ReportLoadFailed(GameObject popupInstance)
        {
            if(customLoadCompleteCallback != null)
            {
                customLoadCompleteCallback(popupInstance, false);
            }
        }

        private void OnLuckyBonusPopupLoaded(LuckyBonusView luckyBonus)
        {
            // Detached so a later load event from the same view does not report again.
            luckyBonus.luckyBonusPopupLoaded -= OnLuckyBonusPopupLoaded;
            if(customLoadCompleteCallback != null)
            {
                customLoadCompleteCallback(luckyBonus.gameObject, true);
            }
        }
    }
}
