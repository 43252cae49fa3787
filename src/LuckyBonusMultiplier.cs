/*
 * Plays a short rolling display on a multiplier badge before revealing the real value.
 * ActivateMultiplier stores the actual multiplier and shows the container and background. Loop
 * then shows a new random whole number and plays the pulse animation; after 0.3 s it either loops
 * again or, after maxLoops rounds, writes the actual value. OnDisable hides the badge, so it stays
 * hidden until the next activation.
 */
using UnityEngine;
using Wellezo.Casino.Unity;

public class LuckyBonusMultiplier : Behavior
{
    protected const string TitleChangeSoundEffect = "titlechange";
    protected const string BadgePulseSoundEffect = "badgepulse";

    //Localize keys
    public const string CurrentWinningsLocKey = "slots.current_winnings";
    public const string TotalWinningsLocKey = "slots.total_chips";

    protected const string AnimationName = "LuckyBonusMultiplierPulse";

    #region Exposed to Editor
    [Wellezo.Casino.RequireField]
    [SerializeField]
    protected GameObject multiplierContainer = null;
    [SerializeField]
    [Wellezo.Casino.RequireField]
    protected GameObject multiplierBackgroundImage = null;
    [SerializeField]
    [Wellezo.Casino.RequireField]
    protected UILabel multiplierLabel = null;
    [Wellezo.Casino.RequireField]
    [SerializeField]
    private float lowestPossibleMultiplier = 0;
    [SerializeField]
    [Wellezo.Casino.RequireField]
    private float highestPossibleMultiplier = 0;
    [SerializeField]
    [Wellezo.Casino.RequireField]
    protected Animation luckyBonusMultiplierPulse = null;
    #endregion

    /// <summary>
    /// With maxLoops 3, Loop shows three random values, after the one set by ActivateMultiplier,
    /// before the real one.
    /// </summary>
    protected int loopCount = 0;
    protected int maxLoops = 3;

    private int currentMultiplier = 0;
    private int actualMultiplier = 0;

    public virtual void Start()
    {
        SetMultiplier();
    }

    public virtual void ActivateMultiplier(int actualMulti)
    {
        loopCount = 0;
        actualMultiplier = actualMulti;
        RecursiveChildActivation(multiplierContainer, true);
        RecursiveChildActivation(multiplierBackgroundImage, true);
        SetMultiplier();
        Loop();
    }

    /// <summary>
    /// Sets the object and its direct children only; deeper descendants keep their own active
    /// flags.
    /// </summary>
    protected void RecursiveChildActivation(GameObject go, bool activate)
    {
        go.SetActive(activate);
        foreach(Transform child in go.transform)
        {
            child.gameObject.SetActive(activate);
        }
    }

    public virtual void OnDisable()
    {
        multiplierContainer.SetActive(false);
        multiplierBackgroundImage.SetActive(false);
    }

    protected void SetMultiplier()
    {
        currentMultiplier = ReturnRandomInt();
        multiplierLabel.text = currentMultiplier.ToString();
    }

    private int ReturnRandomInt()
    {
        // Unity's float Range includes both ends and the result is rounded, so with 1 and 5 the
        // ends are half as likely as 2, 3 or 4.
        float multi = Random.Range(lowestPossibleMultiplier, highestPossibleMultiplier);
        return (int)Mathf.Round(multi);
    }

    protected virtual void Loop()
    {
        loopCount++;
        SetMultiplier();

        StartCoroutine(AnimateMultiplier());
    }

    protected System.Collections.IEnumerator AnimateMultiplier()
    {
        luckyBonusMultiplierPulse.Play();
        yield return new WaitForSeconds(0.3f);
        AnimationComplete();
    }

    protected virtual void AnimationComplete()
    {
        // loopCount was already incremented in Loop, so after the third round 3 < 3 is false and
        // the actual value is shown.
        if(loopCount < maxLoops)
        {
            Loop();
        }
        else
        {
            DisplayActualMultiplier();
        }

    }

    public void DisplayActualMultiplier()
    {
        multiplierLabel.text = actualMultiplier.ToString();
    }
}
