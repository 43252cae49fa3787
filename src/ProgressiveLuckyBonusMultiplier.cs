/*
 * Shows the lucky bonus multiplier badges one at a time: regular, VIP and daily streak. Each
 * Activate method sets which badge children are visible, sets the banner from a localization key,
 * and starts the Animate coroutine. Animate plays sounds, waits, writes the badge text, pulses,
 * waits again, makes the banner visible and then calls the caller's callback. The win animation
 * controller chains the badges through these callbacks, and OnEnable hides all badges so each
 * display starts clean.
 */
using System.Collections;
using System;
using UnityEngine;
using DarkTonic.MasterAudio;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;

public class ProgressiveLuckyBonusMultiplier : LuckyBonusMultiplier
{
    #region Serialized Fields
    [SerializeField]
    [RequireField] private GameObject vipMultiplier;
    
    [SerializeField]
    [RequireField] private GameObject streakMultiplier;
    
    [RequireField]
    [SerializeField] private GameObject chipsWonFloater;
    
    [SerializeField]
    [RequireField] private GameObject vipGemContainer;

    [SerializeField]
    [RequireField] private BannerLabelFader bannerLabelFader;

    [SerializeField]
    [RequireField] private UILabel vipMultiplierLabel;

    [RequireField]
    [SerializeField] private UILabel dailyMultiplierLabel;

    [RequireField]
    [SerializeField] private UILabel bannerLabel;

    [SerializeField]
    [RequireField] private float delayBetweenMultiplierAnimations = 1.0f; //Default

    /// <summary>
    /// The wait before the badge text changes for the VIP and streak badges; the regular badge uses
    /// zero.
    /// </summary>
    [SerializeField]
    [RequireField] private float multiplierWinningsAnimationDuration = 0.85f;
    #endregion

    private const string MultiplierBonusLocKey = "plb.luckybonus.multiplierBonusLabel";
    private const string StreakBonusLocKey = "plb.luckybonus.streakBonusLabel";
    private const string VIPBonusLocKey = "plb.luckybonus.vipBonusHeadlineLabel";

    #region Unity Lifecycle Methods
    public void OnEnable()
    {
        DeactivateAllMultipliers();
        vipGemContainer.SetActive(false);
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// The total time before the callback is waitTime plus delayBetweenMultiplierAnimations; the
    /// text changes only after the first wait.
    /// </summary>
    protected IEnumerator Animate(Action animationCompleteCallback, UILabel label, String labelText, float waitTime)
    {
        MasterAudio.PlaySoundAndForget(TitleChangeSoundEffect);
        yield return new WaitForSeconds(waitTime);
        MasterAudio.PlaySoundAndForget(BadgePulseSoundEffect);
        label.text = labelText;
        
        luckyBonusMultiplierPulse.Play();
        yield return new WaitForSeconds(delayBetweenMultiplierAnimations);
        bannerLabelFader.ResetLabelToVisible();
        
        if (animationCompleteCallback != null)
        {
            animationCompleteCallback();
        }
    }
    
    /// <summary>
    /// The new modifier hides the base method, so only calls made through a
    /// ProgressiveLuckyBonusMultiplier reference run this version.
    /// </summary>
    public new void ActivateRegularMultiplier(String multiplierTextContent, Action animationCompleteCallback)
    {
        RecursiveChildActivation(multiplierContainer, true);
        RecursiveChildActivation(vipMultiplier, false);
        RecursiveChildActivation(streakMultiplier, false);
        vipGemContainer.SetActive(false);
        bannerLabel.text = MultiplierBonusLocKey.ZLocalize();
        bannerLabelFader.ResetLabelToVisible();
        StartCoroutine(Animate(animationCompleteCallback, multiplierLabel, multiplierTextContent, 0.0f));
    }
    
    public void ActivateVipMultiplier(String vipBonus, Action animationCompleteCallback)
    {
        RecursiveChildActivation(multiplierContainer, false);
        RecursiveChildActivation(vipMultiplier, true);
        // The VIP and streak badges share the background image, which the regular badge does not
        // turn on.
        RecursiveChildActivation(multiplierBackgroundImage, true);
        vipGemContainer.SetActive(true);
        bannerLabel.text = VIPBonusLocKey.ZLocalize();
        bannerLabelFader.ResetLabelToVisible();
        StartCoroutine(Animate(animationCompleteCallback, vipMultiplierLabel, vipBonus, multiplierWinningsAnimationDuration));
    }
    
    public void ActivateStreakMultiplier(String dailyBonus, Action animationCompleteCallback)
    {
        RecursiveChildActivation(multiplierContainer, false);
        RecursiveChildActivation(vipMultiplier, false);
        RecursiveChildActivation(streakMultiplier, true);
        RecursiveChildActivation(multiplierBackgroundImage, true);
        // The gem container is shown only for the VIP badge.
        vipGemContainer.SetActive(false);
        bannerLabel.text = StreakBonusLocKey.ZLocalize();
        bannerLabelFader.ResetLabelToVisible();
        StartCoroutine(Animate(animationCompleteCallback, dailyMultiplierLabel, dailyBonus, multiplierWinningsAnimationDuration));
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Hides the three badge groups; the background image and gem container are handled elsewhere.
    /// </summary>
    private void DeactivateAllMultipliers()
    {
        RecursiveChildActivation(vipMultiplier, false);
        RecursiveChildActivation(streakMultiplier, false);
        RecursiveChildActivation(multiplierContainer, false);
    }
    #endregion
}
