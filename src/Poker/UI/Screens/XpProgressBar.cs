/*
 * Animates a slider toward current XP divided by the XP at the level's end. Start hooks
 * long-property changes on the user's poker data, resets the bar to 0, waits if initialDelay is
 * set, and then replays the current XP. Each later "xp" change restarts a coroutine that eases the
 * bar toward the new target every frame. A level end of -1 forces a full bar, and after the first
 * change each update sends "XpProgressBarUpdated" to the optional PlayMaker FSM.
 */
using UnityEngine;
using System.Collections;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Auth;

namespace Wellezo.Poker.UI.Screens
{

public class XpProgressBar : Wellezo.Casino.Unity.Behavior
{
    private const string XpPropertyName = "xp";

    public UISlider xpProgressBar;
    /// <summary>
    /// The fraction of the remaining gap closed each frame; AnimateValue asserts it is in (0, 1].
    /// </summary>
    public float progressRate = 1.0f;
    /// <summary>
    /// When the bar is closer than this to the target, it snaps to the target and the animation
    /// ends.
    /// </summary>
    public float epsilon = 0.001f;
    public float initialDelay = 0.0f;

    public Vector3 tweenEndpointLocalOffset;

    public PlayMakerFSM xpProgressBarFsm;

    private PokerUserData pokerUserData;
    /// <summary>
    /// The last target set; an unchanged target skips restarting the animation.
    /// </summary>
    private float targetValue;
    private bool isInitialXpChangeComplete = false;

    private IEnumerator Start()
    {
        if (CasinoApp.instance.user != null && CasinoApp.instance.user.userData != null)
        {
            this.pokerUserData = CasinoApp.instance.user.userData as PokerUserData;
            this.pokerUserData.LongInfoChanged += OnXpChanged;
            this.xpProgressBar.value = 0.0f;
            this.targetValue = 0.0f;
            if (this.initialDelay > 0.0f) 
            {
                yield return new WaitForSeconds(this.initialDelay);
            }
            // Replays the current XP as a change, so the bar animates up from 0 to its starting
            // fill.
            OnXpChanged(null, XpPropertyName, this.pokerUserData.xp, this.pokerUserData.xp);
        }
        yield break;
    }

    public void OnDestroy()
    {
        User user = CasinoApp.instance.user;
        // Unsubscribes only if the same data object is still the current user's.
        if (user != null && user.userData != null && user.userData == this.pokerUserData)
        {
            this.pokerUserData.LongInfoChanged -= OnXpChanged;
        }
    }

    public void OnXpChanged(UserData userData, string propertyName, long oldValue, long newValue)
    {
        long levelEndXp =  this.pokerUserData.xpLevelEnd;
        if (propertyName != XpPropertyName)
        {
            return;
        }

        // consider 0 to be our normal case 
        // consider -1 to become 1.
        float targetValue = 0;
        // For example, 250 XP with a level end of 1000 gives 0.25; XP above the end clamps to 1,
        // and a level end of 0 or less leaves the target at 0.
        if (levelEndXp > 0)
        {
            targetValue = (float)(newValue) / (float)this.pokerUserData.xpLevelEnd;
            targetValue = Mathf.Clamp(targetValue, 0, 1);
        }

        // Optimization, in case XP doesn't change, dont' restart animation
        // HOWEVER! If levelEnxXp was -1, we still need that transition to play.
        if (this.targetValue == targetValue && levelEndXp != -1)
        {
            // Even an unchanged first value counts as the initial change, so later updates notify
            // the FSM.
            this.isInitialXpChangeComplete = true;
            return;
        }

        this.targetValue = targetValue;

        // A level end of -1 computes a target of 0 above; the bar is forced full here instead.
        if(levelEndXp == -1)
            this.targetValue = 1;


        // Stopping first keeps a single animation running toward the latest target.
        this.StopCoroutine("AnimateValue");
        this.StartCoroutine("AnimateValue");

        // The initial fill sends no FSM event; only later changes do.
        if (!this.isInitialXpChangeComplete)
        {
            this.isInitialXpChangeComplete = true;
        }
        else if (this.xpProgressBarFsm != null)
        {
            this.xpProgressBarFsm.SendEvent("XpProgressBarUpdated");
        }
    }

    private IEnumerator AnimateValue()
    {
        while (true)
        {
            AssertTrue(progressRate > 0, string.Format("XpProgressBar has invalid progress rate {0}.", progressRate));
            AssertTrue(progressRate <= 1, string.Format("XpProgressBar has invalid progress rate {0}.", progressRate));
            
            if (this.xpProgressBar == null)
            {
                yield break;
            }
            
            float absoluteDifference = Mathf.Abs(this.targetValue - this.xpProgressBar.value);
            if (absoluteDifference < epsilon)
            {
                this.xpProgressBar.value = this.targetValue;
                yield break;
            }
            // For example, with a rate of 0.5 going from 0 toward 0.25, the bar reads 0.125, then
            // 0.1875, and so on until it is within epsilon.
            this.xpProgressBar.value = Mathf.Lerp(this.xpProgressBar.value, this.targetValue, progressRate);

            yield return null;
         }
     }
}

} // namespace Wellezo.Poker.UI.Screens
