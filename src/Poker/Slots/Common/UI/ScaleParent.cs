/*
 * Pulses this object's parent by scaling it with iTween, and restores the parent's scale when the
 * component is destroyed. Start records the original local scale and starts a named, looping
 * ScaleBy tween. OnDestroy stops that tween by name and eases back to the saved scale over 0.2
 * seconds.
 */
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class ScaleParent : Behavior
    {
        private const string ScaleTweenPrefix = "scale_";

        public float scaleAmount = 1.1f;
        public float durationInSeconds = .35f;
        public string easingFunction = "easeInOutQuad";
        public string loopType = "pingPong";

        private GameObject parentObject;
        private Vector3 originalScale;
        private string tweenName;


        public void Start()
        {
            // A zero factor would collapse the parent to nothing in x and y.
            AssertTrue(scaleAmount != 0f, "this.scaleAmount={0} == 0", scaleAmount, "slots");
            AssertTrue(transform.parent != null, "this.transform.parent was null", "slots");

            parentObject = transform.parent.gameObject;
            originalScale = parentObject.transform.localScale;
            tweenName = ScaleTweenPrefix + gameObject.GetInstanceID();

            // ScaleBy multiplies x and y by scaleAmount and keeps z. With the defaults the parent
            // grows to 1.1 times its size over 0.35 s and, under pingPong, shrinks back the same
            // way.
            iTween.ScaleBy(parentObject, iTween.Hash
             (
                 "name", tweenName,
                 "amount", new Vector3(scaleAmount, scaleAmount, 1),
                 "islocal", true,
                 "easeType", easingFunction,
                 "loopType", loopType,
                 "time", durationInSeconds
             ));
        }

        public void OnDestroy()
        {
            iTween.StopByName(tweenName);
            iTween.ScaleTo(parentObject, iTween.Hash
             (
                 "scale", originalScale,
                 "islocal", true,
                 "easeType", easingFunction,
                 "loopType", "none",
                 "time", .2f
             ));
        }
    }
}
