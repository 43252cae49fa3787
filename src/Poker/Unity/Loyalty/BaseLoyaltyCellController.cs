/*
 * Base table cell that shows a tooltip button only when its row data enables tooltips and supplies
 * a LoyaltyTooltip with both a header and text. The button is disabled while the tooltip prefab is
 * being requested and re-enabled on deselect. Once the prefab loads, the stored tooltip is handed
 * to the loyalty tooltip controller.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Loyalty.DataModels;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Unity.Loyalty
{
  public class BaseLoyaltyCellController : TooltipCellController, IDictionaryDataBindingUpdater
  {
    [SerializeField, RequireField]
    protected UIButton tooltipButton;

    protected LoyaltyTooltip tooltip;

    protected virtual void Awake()
    {
      tooltipButton.gameObject.SetActive(false);
    }

    public virtual void UpdateFromDictionary(CheckableDictionary dictionary)
    {
      // Hidden first on every update, so a row without a valid tooltip never inherits the button
      // from earlier data.
      tooltipButton.gameObject.SetActive(false);
      var isTooltipEnabled = dictionary.GetBool("isTooltipEnabled", false);
      if (isTooltipEnabled)
      {
        // Any other object type under "tooltip" casts to null and keeps the button hidden.
        tooltip = dictionary.GetObject("tooltip") as LoyaltyTooltip;
        // Do not display the tool tip button if header and body are null or empty
        if (tooltip != null)
        {
          var header = tooltip.tooltipHeader;
          var body = tooltip.tooltipText;
          if (!string.IsNullOrEmpty(header) && !string.IsNullOrEmpty(body))
          {
            tooltipButton.gameObject.SetActive(true);
          }
        }
      }
    }

    // overriden base class functions

    protected override void HandleToolTipPrefabRequested()
    {
      // Disabled for the duration of the request; HandleTooltipDeseleted re-enables it.
      tooltipButton.isEnabled = false;
      base.HandleToolTipPrefabRequested();
    }

    protected override void HandleTooltipDeseleted()
    {
      tooltipButton.isEnabled = true;
      base.HandleTooltipDeseleted();
    }

    protected override void HandleTooltipLoaded()
    {
      var loyaltyTooltipController = tooltipController as LoyaltyTooltipController;
      if (loyaltyTooltipController == null)
      {
        Singleton<Log>.instance.Error("BaseLoyaltyCellController.HandleTooltipLoaded: Can't case tooltip controller to LoyaltyTooltipController");
        return;
      }

      loyaltyTooltipController.SetTooltipData(tooltip);
    }
  }
}
