/*
 * Rocks this object's parent back and forth about its z axis with iTween for as long as this
 * component exists. Start runs a half-length tween to one side, and its completion calls
 * BeginPingPong, which swings the parent between the two extremes without end. OnDestroy stops
 * that tween by its name and eases the parent back to the rotation saved in Start.
 */
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class RotateParent : Behavior
    {
        private const string RotateTweenPrefix = "rotate_";

        public float degrees = 15.0f;
        public float durationInSeconds = 0.75f;
        public string easingFunction = "easeInOutQuad";

        private GameObject parentObject;
        private Vector3 originalRotation;
        private string tweenName;


        public void Start()
        {
            AssertTrue(transform.parent != null, "this.transform.parent was null", "slots");

            parentObject = transform.parent.gameObject;
            originalRotation = parentObject.transform.rotation.eulerAngles;
            // The instance ID makes the tween name unique to this component, so StopByName in
            // OnDestroy stops only this rocking.
            tweenName = RotateTweenPrefix + gameObject.GetInstanceID();

            // tween to the end to kick off the pingpong loop on complete
            iTween.RotateAdd(parentObject, iTween.Hash
             (
                 "name", tweenName,
                 "amount", new Vector3(0, 0, -degrees),
                 "islocal", true,
                 "easeType", easingFunction,
                 "loopType", "none",
                 "time", durationInSeconds / 2,
                 "oncomplete", "BeginPingPong",
                 "oncompletetarget", gameObject
             ));
        }

        /// <summary>
        /// iTween calls this by method name when the first tween ends, so it must keep this name.
        /// Starting from -degrees it adds 2 × degrees, and pingPong repeats that in both
        /// directions. With degrees 15 and duration 0.75, the parent first turns to -15 in 0.375 s,
        /// then swings between -15 and +15 every 0.75 s.
        /// </summary>
        void BeginPingPong()
        {
            // tween back to the start over the full duration
            iTween.RotateAdd(parentObject, iTween.Hash
             (
                 "name", tweenName,
                 "amount", new Vector3(0, 0, 2 * degrees),
                 "islocal", true,
                 "easeType", easingFunction,
                 "loopType", "pingPong",
                 "time", durationInSeconds
             ));
        }

        public void OnDestroy()
        {
            iTween.StopByName(tweenName);
            iTween.RotateTo(parentObject, iTween.Hash
             (
                 "rotation", originalRotation,
                 "islocal", true,
                 "easeType", easingFunction,
                 "loopType", "none",
                 "time", .2f
             ));
        }
    }
}
