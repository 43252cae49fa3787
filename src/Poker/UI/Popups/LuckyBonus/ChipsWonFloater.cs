/*
 * Moves a floating chips-won label from where it sits to a target label, then writes the winnings
 * into that target. Awake hides the full banner, shows the half banner pieces and builds the
 * iTween move options once. AnimateToWinner fills in the duration and destination and starts the
 * move. On finish iTween calls OnAnimateToWinnerComplete by name, which sets the target text,
 * parks this object at winningsLabel, runs the caller's callback and deactivates the object.
 */
using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity;
using System.Collections;

namespace Wellezo.Poker.UI.Popups.LuckyBonus
{
    public class ChipsWonFloater : Behavior
    {
        [SerializeField]
        [RequireField]
        private UILabel myLabel;
        [RequireField]
        [SerializeField]
        private UILabel winningsLabel;

        [RequireField]
        [SerializeField]
        private GameObject fullBanner;
        [RequireField]
        [SerializeField]
        private GameObject halfBannerText;
        [RequireField]
        [SerializeField]
        private GameObject halfBannerCurrency;

        private Action animationCompleteCallback;
        private Hashtable iTweenMoveHash;

        private UILabel finalLocationLabel;
        private long winnings;

        private void Awake()
        {
            fullBanner.SetActive(false);
            halfBannerCurrency.SetActive(true);
            halfBannerText.SetActive(true);

            iTweenMoveHash = new Hashtable();
            iTweenMoveHash.Add("position", Vector3.zero);
            iTweenMoveHash.Add("space", Space.World);
            iTweenMoveHash.Add("easetype", iTween.EaseType.linear);
            iTweenMoveHash.Add("looptype", iTween.LoopType.none);
            iTweenMoveHash.Add("movetopath", true);
            // The move keeps running even while Time.timeScale is zero.
            iTweenMoveHash.Add("ignoretimescale", true);
            // iTween sends this method name as a message to the moved object, so renaming
            // OnAnimateToWinnerComplete stops the completion step.
            iTweenMoveHash.Add("oncomplete", "OnAnimateToWinnerComplete");
            // Movement starts 0.5 s after MoveTo, so a call with duration 1 finishes about 1.5 s
            // later.
            iTweenMoveHash.Add("delay", 0.5f);
        }

        public void AnimateToWinner(float animationDuration, UILabel endPosition, long winnings, Action callback)
        {
            this.winnings = winnings;
            myLabel.text = StringFormatUtility.FormatLongForDollarCurrency(this.winnings, true);
            finalLocationLabel = endPosition;
            animationCompleteCallback = callback;
            iTweenMoveHash["time"] = animationDuration;
            Vector3 endPos = endPosition.gameObject.transform.position;
            iTweenMoveHash["position"] = endPos;
            iTween.MoveTo(gameObject, iTweenMoveHash);
        }

        private void OnAnimateToWinnerComplete()
        {
            finalLocationLabel.text = StringFormatUtility.FormatLongForDollarCurrency(winnings, true);
            gameObject.transform.position = winningsLabel.transform.position;
            animationCompleteCallback();
            gameObject.SetActive(false);

        }
    }
}
