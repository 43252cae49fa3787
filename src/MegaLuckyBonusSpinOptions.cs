/*
 * Keeps three option buttons in step with the gold amount chosen for a mega spin. Each public
 * handler passes its fixed amount (2, 3 or 6) to the lucky bonus controller, then highlights its
 * own button and resets the other two. Start applies the left option, so that choice is the
 * default before any press.
 */
using Wellezo.Casino.Unity;
using UnityEngine;
using Wellezo.Casino;

public class MegaLuckyBonusSpinOptions : Behavior
{
    private const string ButtonSelectedSprite = "lb_btn_background_red_on";
    private const string ButtonNotSelectedSprite = "lb_btn_background";

    private const int LeftButtonGoldAmount = 2;
    private const int CenterButtonGoldAmount = 3;
    private const int RightButtonGoldAmount = 6;

    [RequireField]
    [SerializeField]
    private UISprite leftButton;

    [RequireField]
    [SerializeField]
    private UISprite centerButton;

    [RequireField]
    [SerializeField]
    private UISprite rightButton;

    [RequireField]
    [SerializeField]
    private LuckyBonusController luckyBonusController;

    void Start()
    {
        // Same steps as pressing the left option, so the controller and the sprites agree from the
        // start.
        luckyBonusController.SetGoldAmount(LeftButtonGoldAmount);
        SetActiveAndInActiveSprites(leftButton, centerButton, rightButton);
    }

    public void SetGoldAndSpritesForLeftButton()
    {
        luckyBonusController.SetGoldAmount(LeftButtonGoldAmount);
        SetActiveAndInActiveSprites(leftButton, centerButton, rightButton);
    }

    public void SetGoldAndSpritesForCenterButton()
    {
        luckyBonusController.SetGoldAmount(CenterButtonGoldAmount);
        SetActiveAndInActiveSprites(centerButton, leftButton, rightButton);
    }

    public void SetGoldAndSpritesForRightButton()
    {
        luckyBonusController.SetGoldAmount(RightButtonGoldAmount);
        SetActiveAndInActiveSprites(rightButton, leftButton, centerButton);
    }

    /// <summary>
    /// Only the first argument gets the highlighted sprite and the other two are reset, so each
    /// call leaves exactly one button highlighted.
    /// </summary>
    private void SetActiveAndInActiveSprites(UISprite selected, UISprite notSelected, UISprite alsoNotSelected)
    {
        selected.spriteName = ButtonSelectedSprite;
        notSelected.spriteName = ButtonNotSelectedSprite;
        alsoNotSelected.spriteName = ButtonNotSelectedSprite;
    }
}
