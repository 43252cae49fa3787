/*
 * Label prefab component that LoyaltyPointsPopupManager fills with earned points.
 */
using UnityEngine;

namespace Wellezo.Poker.UI.Screens
{
	public class LoyaltyPtsPopup : TextPopup
	{

	}
}
