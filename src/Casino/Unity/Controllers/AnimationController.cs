using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Wellezo.Casino.Unity.Controllers
{
    [RequireComponent(typeof(Animation))]
    public class AnimationController : Behavior
    {
        public delegate void AnimationFinished(bool terminated);
        
        [SerializeField]
        [RequireField]
        private Animation internalAnimation;

        private Dictionary<string, AnimationFinished> callbackRegistry = new Dictionary<string, AnimationFinished>();

        private void Awake()
        {
            if (null == internalAnimation)
            {
                internalAnimation = GetComponent<Animation>();
            }

            // Without an Animation component the controller disables itself.
            enabled = null != internalAnimation;
        }

        private void OnDisable()
        {
            // Disabling stops everything, so pending callbacks are called with true.
            Stop();
        }

        public void Play(string name)
        {
            Play(name, null);
        }

        public void Play(string name, AnimationFinished callback)
        {
            StartCoroutine(DoPlayAnimation(name, callback));
        }

        public void Stop()
        {
            if (false == internalAnimation.isPlaying)
            {
                return;
            }

            internalAnimation.Stop();

            // create local copy before invoking the callbacks.
            // this is because the invoked callback may possibly re-enter
            // IE, a view's HandleXAnimationFinished may call UIManager.Switch which could 
            // call this Stop() method again, modifying the callbackRegistry dictionary that's
            // being iterated over.
            var callbacksCopy = new Dictionary<string, AnimationFinished>(callbackRegistry);
            callbackRegistry.Clear();

            foreach(AnimationFinished completedCallback in callbacksCopy.Values)
            {
                AnimationFinished cb = completedCallback;
                if (null != cb)
                {
                    cb(true);
                }
            }
        }
        
        public void Stop(string name)
        {
            if (false == internalAnimation.IsPlaying(name))
            {
                return;
            }

            internalAnimation.Stop(name);
            
            // The entry is removed before its callback runs with true, so a callback that plays
            // the clip again keeps its new entry.
            if (callbackRegistry.ContainsKey(name))
            {
                var callback = callbackRegistry[name];
                callbackRegistry.Remove(name);
                if (null != callback)
                {
                    callback(true);
                }
            }
        }

        private IEnumerator DoPlayAnimation(string name, AnimationFinished callback)
        {
            // Starting any clip first stops whatever is playing, so the earlier clip's callbacks
            // fire with true before this one registers.
            Stop();

            if (false == callbackRegistry.ContainsKey(name))
            {
                callbackRegistry.Add(name, null);
            }
            // Callbacks combine as a multicast delegate. A null callback adds nothing but still
            // creates the entry.
            callbackRegistry[name] += callback;

            internalAnimation.Play(name, PlayMode.StopAll);

            while(isPlaying(name))
            {
                // Polled at the end of each frame, so the finish callback fires at the end of the
                // frame in which the clip is first seen as stopped.
                yield return new WaitForEndOfFrame();
            }

            // this is necessary because during the course of playing an animation,
            // an AnimationController.Stop() could have been invoked that invokes the
            // registered callbacks and removes the entries. In this case we want to avoid 
            // triggering a callback twice.
            if (callbackRegistry.ContainsKey(name))
            {
                var callbackEntry = callbackRegistry[name];
                callbackRegistry.Remove(name);
                if (null != callbackEntry)
                {
                    callbackEntry(false);
                }
            }
        }

        // A ClampForever animation stays enabled, so it counts as finished once it has passed its length.
        bool isPlaying(string name)
        {
            var state = internalAnimation[name];
            
            if (null == state)
            {
                return internalAnimation.IsPlaying(name);
            }

            // Example: a ClampForever clip of length 1.0 with time 1.02 counts as finished even
            // though its state is still enabled.
            return state.enabled && (state.wrapMode != WrapMode.ClampForever || state.time <= state.length);
        }
    }
}
