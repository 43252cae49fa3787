using UnityEngine;

namespace Wellezo.Casino.UI
{
	/// <summary>
	/// This monobehavior rotates a specified UI widget.
	/// </summary>
	public class RotateMe : Wellezo.Casino.Unity.Behavior
	{
		private const string RotateTweenPrefix = "rotate_";
		/// <summary>
		/// Degrees added to the current local rotation; the defaults make one full turn around Y.
		/// </summary>
		public float xDegrees = 0;
		public float yDegrees = 360;
		public float zDegrees = 0;
		public float durationInSeconds = .75f;
		public string easingFunction = "easeInOutQuad";

		private Vector3 originalRotation;
		private string tweenName;

		/// <summary>
		/// Rotate this widget.
		/// </summary>
		public void RotateThis()
		{
			originalRotation = transform.rotation.eulerAngles;

			// The instance ID makes the tween name unique per object, so several objects can
			// rotate at once.
			tweenName = RotateTweenPrefix + gameObject.GetInstanceID();

			// Setting up args for rotation tween.
			iTween.RotateAdd(
				transform.gameObject,
				iTween.Hash("name", tweenName, "amount", new Vector3(xDegrees, yDegrees, zDegrees), "islocal", true,
				"easeType", easingFunction, "loopType", "none", "time", durationInSeconds, "oncompletetarget", originalRotation));
		}
	}
}
