/*
 * Shows its game object only when the player's current shootout round appears in roundsToShow. It
 * hides itself in Awake and requests the shootout feature. On arrival it scans the array once,
 * stopping at the first match, and it does not subscribe to later updates.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Shootout;

namespace Wellezo.Poker.UI.Popups
{
	public class ShootoutRoundToggler : Behavior 
	{
		public int[] roundsToShow;

		private ICancelable shootoutFeatureRequest = EmptyCancelable.Instance;

		void Awake()
		{
			// Hidden until the feature answers; an empty roundsToShow keeps it hidden.
			this.gameObject.SetActive(false);
			
			shootoutFeatureRequest = CasinoApp.instance.features.Request<ShootoutFeature>(this.FeatureInitializedHandler);
		}

		private void OnDestroy()
		{
			this.shootoutFeatureRequest.Cancel();
		}

		public void FeatureInitializedHandler(ShootoutFeature feature)
		{
			int currentRound = this.GetCurrentRound(feature);

			bool shouldShow = false;
			int length = this.roundsToShow.Length;

			for (int index = 0; index < length; index++)
			{
				if (this.roundsToShow[index] == currentRound)
				{
					shouldShow = true;
					break;
				}
			}

			this.gameObject.SetActive(shouldShow);
		}

		private int GetCurrentRound(ShootoutFeature feature)
		{
			ShootoutConfig shootoutConfig = feature.shootoutConfig;

			return shootoutConfig.userData.currentRound;
		}
	}

}
