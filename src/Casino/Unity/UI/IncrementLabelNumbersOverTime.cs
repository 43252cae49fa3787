/*
 * Animates a currency label from a start amount to an end amount and then runs an optional
 * callback. SetValuesAndExecute stores the end amount and callback, writes both amounts into a
 * reusable iTween argument table built in Awake, and starts iTween.ValueTo on this GameObject.
 * iTween then calls UpdateLabel by name for each intermediate value, and calls
 * SetFinalLabelValueAndCallback when the tween ends. That final call rewrites the label from the
 * stored long and invokes the callback.
 */
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI
{
/**
 * 
 * Animates the number shown on a label from a starting amount to an ending
 * amount over time and fires a callback when the animation is complete.
 * 
 **/
public class IncrementLabelNumbersOverTime : Behavior 
{
    [RequireField, UnityEngine.SerializeField] private UILabel targetLabel;
    /// <summary>
    /// Read only once in Awake, so changing this field afterwards does not change the duration of
    /// later tweens.
    /// </summary>
    [UnityEngine.SerializeField] private float incrementTimeInSeconds = 0.5f;

    private System.Collections.Hashtable iTweenIncrementHash;
    private long finalValue;
    private System.Action animationCompleteCallback; 

    private void Awake()
    {
        this.iTweenIncrementHash = new System.Collections.Hashtable();
        // Placeholders only; SetNumericValues overwrites "from" and "to" before every tween.
        this.iTweenIncrementHash.Add("from", 0);
        this.iTweenIncrementHash.Add("to", 0);
        this.iTweenIncrementHash.Add("time", this.incrementTimeInSeconds);
        // iTween finds these handlers by method name on this GameObject, so renaming either method
        // silently breaks the animation.
        this.iTweenIncrementHash.Add("onupdate", "UpdateLabel");
        this.iTweenIncrementHash.Add("oncomplete", "SetFinalLabelValueAndCallback");
    }

    public void SetValuesAndExecute(long startingAmount, long endingAmount, System.Action callback)
    {
        this.SetNumericValues(startingAmount, endingAmount);
        this.SetAnimationCompleteCallback(callback);
        this.IncrementValue();
    }

    private void SetNumericValues(long startingAmount, long endingAmount)
    {
        this.finalValue = endingAmount;

        // Both amounts must fit in Int32, because Convert.ToInt32 throws OverflowException
        // otherwise (for example 3,000,000,000); finalValue keeps the full long for the last label
        // text.
        int formattedStartingAmount = System.Convert.ToInt32(startingAmount);
        int formattedEndingAmount = System.Convert.ToInt32(endingAmount);

        this.iTweenIncrementHash["from"] = formattedStartingAmount;
        this.iTweenIncrementHash["to"] = formattedEndingAmount;
    }

    private void SetAnimationCompleteCallback(System.Action callback)
    {
        this.animationCompleteCallback = callback;
    }

    private void IncrementValue()
    {
        iTween.ValueTo(this.gameObject,this.iTweenIncrementHash);
    }

    //Callback method from iTween Value
    public void UpdateLabel(int incrementalValue)
    {
        // Widens the tweened int back to long so the same dollar formatter is used for every frame
        // and for the final value.
        long formattedValue = System.Convert.ToInt64(incrementalValue);

        this.targetLabel.text = StringFormatUtility.FormatLongForDollarCurrency(formattedValue, true);
    }

    //Callback method from iTween Value
    private void SetFinalLabelValueAndCallback()
    {
        // The final text comes from the stored long, not the last tweened int, so the label ends
        // on the exact ending amount.
        this.targetLabel.text = StringFormatUtility.FormatLongForDollarCurrency(finalValue, true);

        // The callback stays stored after it runs, and the next SetValuesAndExecute call replaces
        // it.
        if(this.animationCompleteCallback != null)
        {
            this.animationCompleteCallback();
        }
    }
}
}
