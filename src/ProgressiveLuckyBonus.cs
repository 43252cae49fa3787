/*
 * Progressive variant of the lucky bonus view that always shows the multiplier and stops the reels
 * at the given symbols. After the reel stop time plus the win delay, it fades the spin sound over
 * 0.25 s and plays the win sound. Toggling the marquee also drives the current-streak marquee on
 * its content.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Slots.Common.UI;
using Wellezo.Poker.UI.Popups.LuckyBonus;

public class ProgressiveLuckyBonus : LuckyBonusView
{
    [SerializeField]
    [RequireField]
    private ProgressiveLuckyBonusPopupContent plbContent;

    public override void SpinSuccess(CheckableList reelSymbols, string chipsGranted, long totalChipsWon)
    {
        multiplierGameObject.SetActive(true);
        reelContainer.StopMachineAtSymbols(reelSymbols, ReelDelayTimeFloat, ReelOffset);
        statTracker.TrackSpinResult(chipsGranted, isMega);

        // stop spin audio, do stop sparkles. stop animating reels at specified time and show spinning.
        int slotStopInMilli = ((int)(ReelDelayTimeFloat * 1000) * 3); // Hard Coded 3 is just the number of reels
        // With ReelDelayTimeFloat 0.5 and three reels the stop takes 1500 ms, and the default 600
        // ms win delay puts the sounds at 2100 ms.
        CasinoUtility.InvokeAfterDelay(this, slotStopInMilli + winAnimationDelayInMilliseconds, () =>
        {
            MasterAudio.FadeOutAllOfSound(ReelSpinningAudio, 0.25f);
            MasterAudio.PlaySoundAndForget(WinStateAudio);
        });
    }

    public override void SetMarqueeVfxActive(bool active)
    {
        base.SetMarqueeVfxActive(active);
        plbContent.SetCurrentStreakMarqueeActive(active);
    }
}
