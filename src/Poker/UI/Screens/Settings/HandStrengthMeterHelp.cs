/*
 * A help panel for the hand strength meter. Awake asserts that its serialized references are
 * assigned. Start then shows the title label and the first meter view and hides the loading
 * spinner and the second view.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.UI.Screens.Settings
{
public class HandStrengthMeterHelp : Wellezo.Casino.Unity.Behavior
{
    private const string HsmTwoTitleKey = "hsmtwo.help.title";
    private const string HsmTwoBodyKey = "hsmtwo.help.message";   
    
    [SerializeField] private GameObject hsmOne;
    [SerializeField] private GameObject hsmTwo;
    [SerializeField] private UILabel hsmTitleLabel;
    [SerializeField] private UILabel hsmTwoBodyLabel;
    [SerializeField] private GameObject loadingSpinner;
    
	void Awake()
	{
		// Checks run in Awake so a missing inspector reference is reported before Start
		// dereferences the fields.
		AssertTrue(this.hsmOne != null, "this.hsmOne was null", "SettingsMenu", "HSMTwo");
		AssertTrue(this.hsmTitleLabel != null, "this.hsmTitleLabel was null","SettingsMenu", "HSMTwo");
		AssertTrue(this.hsmTwoBodyLabel != null, "this.hsmTwoBodyLabel was null", "SettingsMenu", "HSMTwo");
		AssertTrue(this.loadingSpinner != null, "this.loadingSpinner was null", "SettingsMenu", "HSMTwo");
	}

    void Start()
    {
        this.hsmTitleLabel.gameObject.SetActive(true);
		this.hsmOne.SetActive(true);
		this.loadingSpinner.SetActive(false);
		this.hsmTwo.SetActive(false);
    }


}
}
