/*
 * Popup that, when its play button is pressed, dismisses itself and then asks the poker router for
 * the serialized destination with its extra data, unless no destination is set.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker;

public class NormalOutroPopup : Popup
{
	[SerializeField]
	private string destination;

	[SerializeField]
	private string additionalData;

	public UILabel staticBody;
	
	protected override PopupDisplayedEventArgs OnDisplayed()
	{
		return PopupDisplayedEventArgs.EmptyInstance;
	}

	protected override PopupDismissedEventArgs OnDismissed()
	{
		return new PopupDismissedEventArgs(0, null);
	}

	public void OnPlayButtonPressed()
	{
		Dismiss();

		if (!string.IsNullOrEmpty(destination))
		{
			Singleton<PokerRouter>.instance.RequestDestination(destination, additionalData);
		}
	}
}
