using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.Features
{
    /// <summary>
    /// The main tab of the league center: a scroll view of the league rules with the FAQ at its
    /// end. Opened through the FAQ button it starts scrolled to the FAQ, otherwise at the top.
    /// </summary>
    public class LeagueCenterMainController : Behavior
    {
        [SerializeField, RequireField]
        private UIScrollView scrollView;

        [SerializeField, RequireField]
        private Transform faqAnchor;

        private bool scrollToFaq;

        public void SetScrollToFaq(bool scrollToFaq)
        {
            this.scrollToFaq = scrollToFaq;
            if (isActiveAndEnabled)
            {
                ApplyScroll();
            }
        }

        private void OnEnable()
        {
            ApplyScroll();
        }

        private void ApplyScroll()
        {
            scrollView.ResetPosition();
            if (!scrollToFaq)
            {
                return;
            }

            Vector3 anchor = scrollView.transform.InverseTransformPoint(faqAnchor.position);
            scrollView.MoveRelative(new Vector3(0f, -anchor.y, 0f));
        }
    }
}
