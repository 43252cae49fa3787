using System;
using System.Globalization;
using System.Net;
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Dispatcher;

namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// Helpers shared by the whole game: deferred invocation on the main thread (by frame or by
    /// delay, cancelable per requester), time, text, GameObject and animation helpers.
    /// </summary>
    public static partial class CasinoUtility
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        #region Deferred invocation

        /// <summary>
        /// Runs the action on the main thread in the next frame's update. Safe to call from any
        /// thread; the requester (may be null) is the key CancelInvokeByRequester uses.
        /// </summary>
        public static ScheduledAction InvokeOnNextFrame(object requester, InvocationHandler action)
        {
            return ActionDispatcher.Schedule(requester, action, 1, 0f);
        }

        /// <summary>
        /// Runs the action frames frames after the current one (at least the next one).
        /// </summary>
        public static ScheduledAction InvokeAfterFrames(int frames, object requester, InvocationHandler action)
        {
            return ActionDispatcher.Schedule(requester, action, frames, 0f);
        }

        /// <summary>
        /// Runs the action in the first frame after delayInMilliseconds of unscaled game time have
        /// passed (never in the current frame). Returns null when there is no action to schedule.
        /// Also callable on the requester, as this.InvokeAfterDelay(delay, action).
        /// </summary>
        public static ScheduledAction InvokeAfterDelay(this object requester, long delayInMilliseconds, InvocationHandler action)
        {
            return ActionDispatcher.Schedule(requester, action, 1, delayInMilliseconds / 1000f);
        }

        /// <summary>
        /// Cancels every invocation still pending for this requester (also callable on it, as
        /// this.CancelInvokeByRequester()).
        /// </summary>
        public static void CancelInvokeByRequester(this object requester)
        {
            ActionDispatcher.CancelByRequester(requester);
        }

        #endregion

        #region Time

        public static DateTime UnixEpochStartDate()
        {
            return UnixEpoch;
        }

        /// <summary>
        /// Seconds since the Unix epoch, with the fraction.
        /// </summary>
        public static double CurrentEpochTimeSeconds()
        {
            return (DateTime.UtcNow - UnixEpoch).TotalSeconds;
        }

        /// <summary>
        /// The device's offset from UTC in hours, as the "UTC" request parameter: "-5", "0",
        /// "5.5".
        /// </summary>
        public static string GetTimeZoneCode()
        {
            TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            return offset.TotalHours.ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        #region Text and numbers

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        /// <summary>
        /// Turns HTML entities ("&amp;amp;", "&amp;#39;") back into their characters.
        /// </summary>
        public static string DecodeHTMLString(string text)
        {
            return string.IsNullOrEmpty(text) ? text : WebUtility.HtmlDecode(text);
        }

        /// <summary>
        /// The zsig parameter EP requests end with: the MD5 hex digest of the complete URL. The
        /// code holds no signing secret, so the digest covers the URL alone.
        /// </summary>
        public static string GetZsigForUrl(string url)
        {
            return (url ?? string.Empty).Md5Hash();
        }

        #endregion

        #region GameObjects and widgets

        public static void SetLayerOfGameObjectAndChildren(GameObject gameObject, int layer)
        {
            UnityExtensionMethods.SetLayerRecursive(gameObject, layer);
        }

        /// <summary>
        /// Sets the object and every object under it active or inactive.
        /// </summary>
        public static void SetActiveRecursively(GameObject gameObject, bool active)
        {
            if (gameObject == null)
            {
                return;
            }
            gameObject.SetActive(active);
            Transform transform = gameObject.transform;
            for (int i = 0; i < transform.childCount; i++)
            {
                SetActiveRecursively(transform.GetChild(i).gameObject, active);
            }
        }

        /// <summary>
        /// The widget takes its original colour with fadeAmount added to the alpha (kept in
        /// 0..1): a negative amount fades it out.
        /// </summary>
        public static void AdditiveFade(UIWidget widget, Color originalColor, float fadeAmount)
        {
            if (widget == null)
            {
                return;
            }
            Color color = originalColor;
            color.a = Mathf.Clamp01(originalColor.a + fadeAmount);
            widget.color = color;
        }

        /// <summary>
        /// The widget takes its original colour with the alpha scaled by fadeAmount: 0.5 halves
        /// it.
        /// </summary>
        public static void RelativeFade(UIWidget widget, Color originalColor, float fadeAmount)
        {
            if (widget == null)
            {
                return;
            }
            Color color = originalColor;
            color.a = Mathf.Clamp01(originalColor.a * fadeAmount);
            widget.color = color;
        }

        #endregion

        #region Animation

        public static void SetAnimationSettings(Animation animation, string clipName, WrapMode wrapMode, AnimationBlendMode blendMode, float speed, int layer)
        {
            AnimationState state = GetAnimationState(animation, clipName, "SetAnimationSettings");
            if (state == null)
            {
                return;
            }
            state.wrapMode = wrapMode;
            state.blendMode = blendMode;
            state.speed = speed;
            state.layer = layer;
        }

        public static void SetAnimationSpeed(Animation animation, string clipName, float speed)
        {
            AnimationState state = GetAnimationState(animation, clipName, "SetAnimationSpeed");
            if (state != null)
            {
                state.speed = speed;
            }
        }

        /// <summary>
        /// Moves the clip to time, in seconds or, when normalized, as a fraction of its length.
        /// </summary>
        public static void SetAnimationTime(Animation animation, string clipName, float time, bool normalized)
        {
            AnimationState state = GetAnimationState(animation, clipName, "SetAnimationTime");
            if (state == null)
            {
                return;
            }
            if (normalized)
            {
                state.normalizedTime = time;
            }
            else
            {
                state.time = time;
            }
        }

        private static AnimationState GetAnimationState(Animation animation, string clipName, string method)
        {
            if (animation == null)
            {
                Singleton<Log>.instance.Error("CasinoUtility.{0} called without an Animation for clip={1}", method, clipName);
                return null;
            }
            AnimationState state = animation[clipName];
            if (state == null)
            {
                Singleton<Log>.instance.Error("CasinoUtility.{0} found no clip={1} on {2}", method, clipName, animation.gameObject.name);
            }
            return state;
        }

        #endregion
    }
}
