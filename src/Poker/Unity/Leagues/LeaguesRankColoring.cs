/*
 * Tints a UIWidget and/or a ParticleSystem's start color by the user's place in their leagues
 * bucket: high inside the promotion cutoff, low inside the demotion zone, medium between them, and
 * the default color when the data is missing. Colors are set at once or faded frame by frame in
 * Update toward destinationColor. Each leaderboard change recolors, or only ones with a nonzero
 * rank delta when onlyOnRankChange is set, and can schedule a delayed return to the default color.
 * OnDestroy cancels the feature request, unsubscribes and cancels any pending delayed revert.
 */
using UnityEngine;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Features.Leagues;

namespace Wellezo.Poker.Unity.Leagues
{
	public class LeaguesRankColoring : Behavior
	{
		public Color rankHighColor;
		public Color rankMediumColor;
		public Color rankLowColor;

		public Color defaultColor;

		public UIWidget widgetToColor;
		public ParticleSystem particleSystemToColor;

		public bool changeBackToDefaultColor;
		public bool smoothTransition;
		public bool onlyOnRankChange;

		// Time for a fading action to complete, in milliseconds.
		public int lengthOfTransitionInMilliseconds;

		// Represents how long the new color lasts.  Only used if ChangeBackToDefaultColor is true.
		public int durationOfRankColoringInMilliseconds;

		private Color destinationColor;

		private bool currentlyTransitioning;

		private float elapsedTransitionTime;

		private Wellezo.Casino.Utility.ICancelable leaguesFeatureRequest = Wellezo.Casino.Utility.EmptyCancelable.Instance;

		private void Start()
		{
			leaguesFeatureRequest = Wellezo.Casino.CasinoApp.instance.features.Request<LeaguesFeature>(LeaguesFeatureInitialized);

			// Colors immediately without a fade; if the feature is not cached yet this gives the
			// default color.
			if (!onlyOnRankChange)
			{
				UpdateColor(false);
			}
		}

		private void OnDestroy()
		{
			leaguesFeatureRequest.Cancel();
			LeaguesFeature leaguesFeature = Wellezo.Casino.CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature != null)
			{
				leaguesFeature.BucketLeaderboardChanged -= BucketLeaderboardChanged;
			}
			CasinoUtility.CancelInvokeByRequester(this);
		}

		private void LeaguesFeatureInitialized(LeaguesFeature leaguesFeature)
		{
			leaguesFeature.BucketLeaderboardChanged += BucketLeaderboardChanged;
		}

		private void BucketLeaderboardChanged()
		{
			LeaguesFeature leaguesFeature = Wellezo.Casino.CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (!onlyOnRankChange || (leaguesFeature != null && leaguesFeature.bucketRankDelta != 0))
			{
				UpdateColor(smoothTransition);
				if (changeBackToDefaultColor)
				{
					// Cancelling first leaves only the newest revert pending when changes arrive
					// close together.
					CasinoUtility.CancelInvokeByRequester(this);

					// Negative settings count as 0; with a 2000 ms duration and a 500 ms smooth
					// transition, the revert starts 2500 ms later, after the fade-in has had time
					// to finish.
					int lengthOfTime = System.Math.Max(0, durationOfRankColoringInMilliseconds);

					if (smoothTransition)
					{
						lengthOfTime += System.Math.Max(0, lengthOfTransitionInMilliseconds);
					}

					CasinoUtility.InvokeAfterDelay(this, lengthOfTime, delegate()
					{
						UpdateColor(smoothTransition, defaultColor);
					});
				}
			}
		}

		private void UpdateColor(bool withFade)
		{
			Color colorToUse = defaultColor;

			var feature = Wellezo.Casino.CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			var leaderboard = feature?.bucketLeaderboard;
			var user = leaderboard?.user;
			var subTiers = feature?.subTiers;

			// currentTier must index into subTiers, so it has to be from 0 to Count - 1.
			if (feature != null && user != null && subTiers.Count > feature.currentTier && feature.currentTier >= 0)
			{
				LeaguesSubTierData subTier = subTiers[feature.currentTier];

				// rank is zero based, and promotionCutoff and demotionCutoff are both one based
				if ((long)user.ranking < subTier.promotionCutoff)
				{
					colorToUse = rankHighColor;
				}
				else if ((long)user.ranking >= feature.maxBucketSize - subTier.demotionCutoff)
				{
					colorToUse = rankLowColor;
				}
				else
				{
					colorToUse = rankMediumColor;
				}
			}

			UpdateColor(withFade, colorToUse);
		}

		private void UpdateColor(bool withFade, Color colorToUse)
		{
			if (!withFade)
			{
				if (widgetToColor != null)
				{
					widgetToColor.color = colorToUse;
				}

				if (particleSystemToColor != null)
				{
					particleSystemToColor.startColor = colorToUse;
				}

				currentlyTransitioning = false;
			}
			else
			{
				// A fade only records the target here; Update does the blending, starting from
				// whatever color is showing now.
				destinationColor = colorToUse;
				currentlyTransitioning = true;
			}
		}

		private void Update()
		{
			if (currentlyTransitioning)
			{
				bool shouldStillTransition = false;

				if (widgetToColor != null)
				{
					// Fades run only for transitions longer than 100 ms, otherwise the color
					// snaps. Each frame lerps from the current color with a growing fraction that
					// Color.Lerp clamps at 1, and the elapsed time resets to 0 on completion so
					// the next fade starts fresh.
					if (elapsedTransitionTime < lengthOfTransitionInMilliseconds && lengthOfTransitionInMilliseconds > 100)
					{
						elapsedTransitionTime += (Time.deltaTime * 1000);

						widgetToColor.color = Color.Lerp(widgetToColor.color, destinationColor, elapsedTransitionTime / lengthOfTransitionInMilliseconds);

						shouldStillTransition = true;
					}
					else
					{
						widgetToColor.color = destinationColor;
						elapsedTransitionTime = 0.0f;
					}
				}

				if (particleSystemToColor != null)
				{
					if (elapsedTransitionTime < lengthOfTransitionInMilliseconds && lengthOfTransitionInMilliseconds > 100)
					{
						elapsedTransitionTime += (Time.deltaTime * 1000);

						particleSystemToColor.startColor = Color.Lerp(particleSystemToColor.startColor, destinationColor, elapsedTransitionTime / lengthOfTransitionInMilliseconds);

						shouldStillTransition = true;
					}
					else
					{
						particleSystemToColor.startColor = destinationColor;
						elapsedTransitionTime = 0.0f;
					}
				}
				// Stays true while either target is still fading.
				currentlyTransitioning = shouldStillTransition;
			}
		}
	}
}
