/*
 * Banner with two actions. Each handler raises its own event when a listener is attached, then
 * calls DismissButtonClicked, so listeners run before the banner starts dismissing.
 */
using UnityEngine;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Unity.UI;

namespace Wellezo.Casino.Unity.UI.Popups
{
public class TwoButtonBanner : BannerPopup {

	#region Editor variables
	[RequireField]
	public UITexture image;
	[RequireField]
		public UILabel buttonLabel;
	#endregion

	/// <summary>
	/// Raised when the banner button is clicked.
	/// </summary>
	public event ButtonClicked bannerButtonClicked;

	public event ButtonClicked cancelClicked;

	public void FireCancelClicked()
	{
		if(cancelClicked != null){
			cancelClicked();
		}
		DismissButtonClicked();
	}

	public void OnBannerButtonClicked(){
		if(bannerButtonClicked != null){
		bannerButtonClicked();
		}
		DismissButtonClicked();
	}
}
}
