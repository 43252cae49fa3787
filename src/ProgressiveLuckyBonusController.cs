/*
 * Extends the lucky bonus controller for the progressive layout. Normal display shows the full
 * banner and the multiplier explanation, and mega display swaps in the half banner pieces. A win
 * state hands final results to the progressive animation controller, whose callback leads to the
 * switch into mega display. From normal mode the switch waits two seconds, plays the transition
 * sound and animation, then sets the mega state and shows the currency frame.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Poker.UI.Popups.LuckyBonus;
using System.Collections;

public class ProgressiveLuckyBonusController : LuckyBonusController
{
    private const float AnimationDisplayTime = 2f;

    [SerializeField]
    [RequireField]
    protected ProgressiveLuckyBonusWinAnimationController progAnimationController;
    [SerializeField]
    [RequireField]
    private UILabel totalWinningsCell;

    [SerializeField]
    [RequireField]
    private Animation luckyToMegaTransition;

    [SerializeField]
    [RequireField]
    private GameObject currencyFrame;

    [SerializeField]
    [RequireField]
    private GameObject halfBannerText;
    [SerializeField]
    [RequireField]
    private GameObject halfBannerWinnings;
    [SerializeField]
    [RequireField]
    private GameObject fullBanner;
    [SerializeField]
    [RequireField]
    private GameObject multiplierExplanation;

    [SerializeField]
    [RequireField]
    private UILabel halfBannerWinningsLabel;

    protected override void Start()
    {
        totalWinningsCell.text = "slots.current_winnings".ZLocalize();
        base.Start();
    }

    protected override void OnNormalDisplay()
    {
        fullBanner.SetActive(true);
        multiplierExplanation.SetActive(true);

        halfBannerText.SetActive(false);
        halfBannerWinnings.SetActive(false);
        base.OnNormalDisplay();
    }

    protected override void OnDisplayMega()
    {
        fullBanner.SetActive(false);
        multiplierExplanation.SetActive(false);

        halfBannerText.SetActive(true);
        halfBannerWinnings.SetActive(true);
        base.OnDisplayMega();
    }

    protected override void OnWinState()
    {
        progAnimationController.DisplayFinalResults(OnWinningDisplayComplete);
    }

    protected override void DisplayWinnings(GameObject requestedPrefab)
    {
        if (requestedPrefab != null)
        {
            requestedPrefab.SetActive(true);
        }
        else
        {
            Singleton<Log>.instance.Error("LuckyBonusController received a null prefab when requesting {0}, user will not see winning prefab!", WinStatePrefabName);
        }
        // The mega switch starts even when the prefab is null, so a missing prefab only leaves out
        // the win art.
        StartCoroutine(WaitAndSwitchToMega());
    }

    protected override IEnumerator WaitAndSwitchToMega()
    {
        // Holds the win display for AnimationDisplayTime (2 s) of scaled time, so a zero timeScale
        // stalls the transition.
        yield return new WaitForSeconds(AnimationDisplayTime);
        MasterAudio.PlaySoundAndForget(LuckyBonusToMegaLuckyBonusTransitionSound);
        luckyToMegaTransition.Play();
        UpdateState(State.MegaDisplay);
        currencyFrame.SetActive(true);
    }

    protected override void OnWinningDisplayComplete()
    {
        // Already in mega mode there is no transition to play, so the state and the frame are set
        // at once.
        if (!luckyBonusViewScript.isMega)
        {
            StartCoroutine(WaitAndSwitchToMega());
            return;
        }
        UpdateState(State.MegaDisplay);
        currencyFrame.SetActive(true);
    }
}
