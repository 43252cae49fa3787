using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI;

using UnityEngine;

using System.Collections;

/// <summary>
/// This class coordinates the behavior of a pot floater game object. It animates the floater to a winner.
/// </summary>
namespace Wellezo.Poker.UI
{
    /// <summary>
    /// Pooled floater that flies a winner's share from the pot to the winner's chip label. It
    /// returns itself to the pool on arrival.
    /// </summary>
    public class PotFloater : Behavior
    {
        [SerializeField]
        [RequireField]
        private GameObject potDisplayBackground;

        [SerializeField]
        [RequireField]
        private GameObject potDisplayLabel;

        [SerializeField]
        [RequireField]
        private UIPanel potDisplayPanel;

        private PotDisplayController potDisplayController = null;

        private Hashtable iTweenMoveHash = null;
        private const string PlayerActionAnimation = "PlayerActionAnimation";
        private const string PotFloaterFadeAnimation = "PotFloaterFadeOut";

        private AnimatedCurrencyLabel playerChipLabel = null;
        private Animation playerActionAnimation = null;

        private void Awake()
        {
            playerActionAnimation = this.GetComponent<Animation>();
            AssertTrue(playerActionAnimation != null, "Could not find playerActionAnimation on PotFloater");

            //don't want the scale reset changing the layout
            potDisplayBackground.transform.localScale = Vector3.one;
            potDisplayLabel.transform.localScale = Vector3.one;
            potDisplayPanel.alpha = 1;

            // Built once per instance and reused. AnimateToWinner overwrites "time" and "position"
            // on every call, so the zero position here is only a starting entry.
            iTweenMoveHash = new Hashtable();
            iTweenMoveHash.Add("position", Vector3.zero);
            iTweenMoveHash.Add("space", Space.World);
            iTweenMoveHash.Add("easetype", iTween.EaseType.linear);
            iTweenMoveHash.Add("looptype", iTween.LoopType.none);
            iTweenMoveHash.Add("movetopath", true);
            // Lets the move run even when Time.timeScale is 0.
            iTweenMoveHash.Add("ignoretimescale", true);
            // iTween calls this method by name on the moved object, so renaming
            // OnAnimateToWinnerComplete silently stops the completion step.
            iTweenMoveHash.Add("oncomplete", "OnAnimateToWinnerComplete");
        }

        /// <summary>
        /// Animate to winner. 
        /// </summary>
        /// <param name="animationDurationMilliseconds">The animation duration for this pot to animate to the winners.</param>
        /// <param name="winnersLabel">The winners chips label to animate this pot to.</param>
        public void AnimateToWinner(int animationDurationMilliseconds, AnimatedCurrencyLabel winnersLabel)
        {
            // Example: 3000 ms gives a 1 second move and 1500 ms gives 0.5 seconds. The float cast
            // keeps the fraction.
            float time = (float)animationDurationMilliseconds / 3000;

            iTweenMoveHash["time"] = time;

            playerChipLabel = winnersLabel;

            Vector3 winnerPosition = winnersLabel.gameObject.transform.position;
            iTweenMoveHash["position"] = winnerPosition;

            // Freezes the winner's chip count while the floater is in flight. It is re-enabled
            // only in OnAnimateToWinnerComplete.
            playerChipLabel.allowDisplayUpdate = false;
            iTween.MoveTo(gameObject, iTweenMoveHash);
        }

        /// <summary>
        /// Called when [animate to winner complete]. 
        /// </summary>
        private void OnAnimateToWinnerComplete()
        {
            playerActionAnimation.Play(PlayerActionAnimation, PlayMode.StopAll);
            playerActionAnimation.Blend(PlayerActionAnimation);
            playerChipLabel.allowDisplayUpdate = true;

            playerActionAnimation.Play(PotFloaterFadeAnimation, PlayMode.StopAll);
            playerActionAnimation.Blend(PotFloaterFadeAnimation);

            // Recycled in the same frame the fade is started.
            PrefabPoolManager.instance.Recycle(gameObject);
        }
    }
}
