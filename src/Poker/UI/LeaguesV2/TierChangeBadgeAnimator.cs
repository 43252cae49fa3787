using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.LeaguesV2
{
    /// <summary>
    /// Walks a badge through a run of tiers (a promotion over several tiers, a week's rollover):
    /// each tier is shown for secondsPerStep and the badge stays on the last one.
    /// </summary>
    public class TierChangeBadgeAnimator : Behavior
    {
        [SerializeField, RequireField]
        private BadgeDisplayer badge;

        [SerializeField]
        private float secondsPerStep = 0.75f;

        private Coroutine running;

        public void SetupAndPlayAnimation(List<TierChangeBadgeAnimatorStep> steps)
        {
            if (steps == null || steps.Count == 0)
            {
                Log.instance.Warning("TierChangeBadgeAnimator.SetupAndPlayAnimation called without steps on {0}", name);
                return;
            }

            if (running != null)
            {
                StopCoroutine(running);
            }
            running = StartCoroutine(PlaySteps(new List<TierChangeBadgeAnimatorStep>(steps)));
        }

        private IEnumerator PlaySteps(List<TierChangeBadgeAnimatorStep> steps)
        {
            for (int i = 0; i < steps.Count; i++)
            {
                badge.SetupBadge(steps[i].tierName, steps[i].tierDisplayName);
                if (i < steps.Count - 1)
                {
                    yield return new WaitForSeconds(secondsPerStep);
                }
            }
            running = null;
        }
    }
}
