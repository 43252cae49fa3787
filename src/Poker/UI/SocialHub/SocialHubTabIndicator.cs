/*
 * Base for social hub tab badges: subclasses set currentCount and call UpdateIndicator.
 */
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.SocialHub
{
    public abstract class SocialHubTabIndicator : Behavior
    {
        [SerializeField] 

        private UISprite indicatorSprite;

        private bool tabActive;

        protected int currentCount;

        private void Awake()
        {
            AssertTrue(indicatorSprite != null, "Indicator sprite is null");
        }

        public void UpdateIndicator()
        {
            // The badge shows only for an inactive tab with a count above zero.
            // SetTabActive(false) does not show it again until UpdateIndicator runs.
            indicatorSprite.enabled = !tabActive && currentCount > 0;
        }

        public void SetTabActive(bool tabActive)
        {
            this.tabActive = tabActive;

            if (this.tabActive)
            {
                indicatorSprite.enabled = false;
            }
        }
    }
}
