/*
 * Pressing adds IncrementAmount to the label's integer text and writes it back, then has the
 * BetSlider object reread its wallet and snap labels.
 */
using UnityEngine;

public class AdjustLabelValue : MonoBehaviour {
    public UILabel ButtonLabel;
	public int ButtonValue;
	public int IncrementAmount;
	
	// Use this for initialization
	void Start () {
		this.ButtonValue = int.Parse(ButtonLabel.text);
	}
		
	public void OnPress(bool isPressed)
	{
		if (isPressed)
		{
            this.ButtonValue = int.Parse(ButtonLabel.text);
			this.ButtonValue += IncrementAmount;
			ButtonLabel.text = this.ButtonValue.ToString();
            GameObject.Find("BetSlider").GetComponent<BetSlider>().OnChangeValue();
		}
	}	
}
