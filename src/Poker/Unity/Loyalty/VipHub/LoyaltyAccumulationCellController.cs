/*
 * Shows one loyalty accumulation method as a row with a label, an icon loaded from an asset atlas
 * and an optional tooltip button. UpdateCell stores the method and starts an asynchronous atlas
 * load. ShowTooltip then requests a pooled LoyaltyTooltipController prefab, fills it from the
 * stored method, and positions it a few frames later. While a tooltip is open its button stays
 * disabled, and deselecting the tooltip recycles it and enables the button again. OnDestroy
 * removes the pending asset and pool requests and the deselect subscription tied to this cell.
 */
using Wellezo.Casino;
using Wellezo.Casino.Loyalty.DataModels;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using UnityEngine;

namespace Wellezo.Poker.Unity.Loyalty.VipHub
{
    public class LoyaltyAccumulationCellController : Behavior
    {
        /// <summary>
        /// Delay between filling the tooltip and reading its background height in SetTooltip.
        /// </summary>
        private const int FramesToWaitBeforeShowingTooltip = 3;
        private const string ButtonTargetBuyPage = "BuyPagePopup";

        [RequireField]
        [SerializeField]
        private UILabel accumulationMethodName;

        [SerializeField]
        [RequireField]
        private UISprite methodSprite;

        [SerializeField]
        [RequireField]
        private UIButton tooltipButton;

        private string atlasName;
        private string spriteName;
        private LoyaltyTooltip tooltip;
        private LoyaltyTooltipController tooltipController;
        private AccumulationMethod accumulationMethod;

        /// <summary>
        /// Where a freshly loaded tooltip is parked until SetTooltip moves it to its final place.
        /// </summary>
        [SerializeField]
        [RequireField]
        private Vector3 offscreenLocalPositionToSpawnToolTip = new Vector3(10000, 10000, 0);

        [SerializeField]
        [RequireField]
        private Vector3 tooltipTopLocalPosition = new Vector3(225, -50, 0);

        [SerializeField]
        [RequireField]
        private int tooltipPointerHeight = 30;

        [SerializeField]
        [RequireField]
        protected int tooltipButtonHeight = 100;

        void Awake()
        {
            // Hidden until UpdateCell finds a tooltip with both a header and text.
            tooltipButton.gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(this);

            // The pool request is removed only while the pool singleton is still valid; the asset
            // manager is called unconditionally.
            if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
            {
                BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
            }

            if (tooltipController != null)
            {
                tooltipController.OnTooltipDeselected -= OnTooltipDeselected;
            }
        }

        public void UpdateCell(AccumulationMethod currentMethod)
        {
            if (currentMethod == null)
            {
                Log.instance.Error("LoyaltyAccumulationCellController.UpdateCell CurrentMethod is null");
                return;
            }

            accumulationMethodName.text = currentMethod.cellText;
            atlasName = currentMethod.atlasName;
            spriteName = currentMethod.spriteName;
            // Both names are needed: the atlas name drives the load, and the sprite name is read
            // from the field when the load completes in OnAssetLoaded.
            if (!string.IsNullOrEmpty(atlasName) && !string.IsNullOrEmpty(spriteName))
            {
                BehaviorSingleton<AssetManager>.instance.Load<GameObject>(this, atlasName, OnAssetLoaded);
            }

            // Reset first so a reused cell does not keep the button from a previous method. It is
            // shown only under the same header-and-text condition that SetTooltipData requires.
            tooltipButton.gameObject.SetActive(false);
            if (currentMethod.tooltip != null && !string.IsNullOrEmpty(currentMethod.tooltip.tooltipHeader) && !string.IsNullOrEmpty(currentMethod.tooltip.tooltipText))
            {
                tooltipButton.gameObject.SetActive(true);
            }

            accumulationMethod = currentMethod;
        }

        public void ShowTooltip()
        {
            if (accumulationMethod == null || accumulationMethod.tooltip == null)
            {
                Log.instance.Error("LoyaltyAccumulationCellController.ShowTooltip AccumulationMethod or tool tip is null");
                return;
            }
            BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, LoyaltyTooltipController.TooltipPrefabName, gameObject.transform, OnTooltipLoaded);
            // Stays disabled until OnTooltipDeselected, so the same cell cannot request a second
            // tooltip while one is open.
            tooltipButton.isEnabled = false;
        }

        private void OnTooltipLoaded(GameObject tooltipPrefab)
        {
            if (tooltipPrefab == null)
            {
                Log.instance.Error("LoyaltyAccumulationCellController.OnTooltipLoaded failed to load tooltipPrefab={0}. User won't see a tooltip", LoyaltyTooltipController.TooltipPrefabName);
                return;
            }

            tooltipPrefab.gameObject.transform.localPosition = offscreenLocalPositionToSpawnToolTip;

            tooltipController = tooltipPrefab.GetComponent<LoyaltyTooltipController>();

            if (tooltipController == null)
            {
                Log.instance.Error("Missing tooltip controller on the tooltip prefab={0}. User won't see a tooltip", LoyaltyTooltipController.TooltipPrefabName);
                tooltipPrefab.SetActive(false);
                return;
            }

            // Removing and then adding keeps exactly one subscription if the same pooled instance
            // is handed back again.
            tooltipController.OnTooltipDeselected -= OnTooltipDeselected;
            tooltipController.OnTooltipDeselected += OnTooltipDeselected;
            tooltipController.EnableTooltipPointer(TooltipController.PointerPositions.BottomRight);

            tooltipController.SetTooltipData(accumulationMethod.tooltip);

            // SetTooltip runs three frames later and reads the background sprite height at that
            // point, after SetTooltipData has set the labels.
            CasinoUtility.InvokeAfterFrames(FramesToWaitBeforeShowingTooltip, this, SetTooltip);
        }

        private void SetTooltip()
        {
            // The offset raises the top by the tooltip's full height. With the defaults (225, -50,
            // 0), a pointer height of 30, a button height of 100 and a background height of 200, y
            // = -50 + 200 + 30 + 100 = 280, giving (225, 280, 0).
            Vector3 finalPosition = tooltipTopLocalPosition + new Vector3(0, tooltipController.backgroundUiSprite.height + tooltipPointerHeight + tooltipButtonHeight, 0);
            tooltipController.SetTooltipPosition(finalPosition);
        }

        private void OnTooltipDeselected(GameObject tooltip)
        {
            // Detaches from the tooltip, returns it to the pool and lets the player open it again.
            if (tooltipController != null)
            {
                tooltipController.OnTooltipDeselected -= OnTooltipDeselected;
            }
            BehaviorSingleton<PrefabPoolManager>.instance.Recycle(tooltip);
            tooltipButton.isEnabled = true;
        }

        private void OnAssetLoaded(string atlasName, object gameObject)
        {
            GameObject atlas = gameObject as GameObject;
            if (atlas == null)
            {
                Log.instance.Error("LoyaltyAccumulationCellController.OnAssetLoaded: loaded gameobject is null");
                return;
            }

            // The parameters atlasName and gameObject hide the field and the component property,
            // so the field is read through this.
            if (string.IsNullOrEmpty(this.atlasName))
            {
                Log.instance.Error("LoyaltyAccumulationCellController.OnAssetLoaded: Atlas name is null or empty");
                return;
            }

            UIAtlas loadedAtlas = atlas.GetComponent<UIAtlas>();

            if (loadedAtlas == null)
            {
                Log.instance.Error("LoyaltyAccumulationCellController.OnAssetLoaded: could not find atlas component on prefab={0}", atlas.name);
                return;
            }

            // spriteName is the field's current value, so if UpdateCell ran again before this load
            // finished, the newer sprite name is applied.
            methodSprite.atlas = loadedAtlas;
            methodSprite.spriteName = spriteName;
        }
    }
}
