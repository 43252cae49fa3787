using System.Collections;
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// Provides support for the common loading screen to be shown or hidden via an animated {@UnityEngine.Animation}.
    /// If there is no animation to show or hide for a state required the
    /// controller will immediately return without waiting.
    /// </summary>
    public class LoadingScreenAnimatedController : LoadingScreenDisplayController
    {
        [SerializeField] private Animation targetAnimation;
        [SerializeField] private string showAnimationClipName;
        [SerializeField] private string hideAnimationClipName;

        public void Awake()
        {
            AssertTrue(this.targetAnimation != null, "LoadingScreenAnimatedController {0}: Animation object must be set in the inspector.", gameObject.name);
        }

        protected override IEnumerator PerformShow()
        {
            // A missing or empty clip name, or a clip not found on the Animation, skips playback
            // and finishes at once.
            if (!string.IsNullOrEmpty(this.showAnimationClipName) &&
                this.targetAnimation[this.showAnimationClipName] != null)
            {
                this.targetAnimation.Play(this.showAnimationClipName);
                // Waits for the clip's length so Shown is raised only after the animation has
                // played.
                yield return new WaitForSeconds(this.targetAnimation[this.showAnimationClipName].length);
            }
        }

        protected override IEnumerator PerformHide()
        {
            if (!string.IsNullOrEmpty(this.hideAnimationClipName) &&
                this.targetAnimation[this.hideAnimationClipName] != null)
            {
                this.targetAnimation.Play(this.hideAnimationClipName);
                // In the same way, the object is deactivated only after the hide clip's length has
                // elapsed.
                yield return new WaitForSeconds(this.targetAnimation[this.hideAnimationClipName].length);
            }
        }
    }
}
