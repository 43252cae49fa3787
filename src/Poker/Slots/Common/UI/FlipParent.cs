/*
 * Spins the parent object by 360 degrees in a loop, around Y for Vertical or X for Horizontal,
 * using an iTween tween named per instance. On destroy it stops that tween and rotates the parent
 * back to the rotation captured at Start.
 */
using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI
{
	/// <summary>
	/// Flip a parent object down the Y axis.
	/// </summary>
	public class FlipParent : Wellezo.Casino.Unity.Behavior
	{
		public enum FlipAxis
		{
			Vertical,
			Horizontal
		}
				
	    public float durationInSeconds = 0.5f;
		public FlipAxis axis = FlipAxis.Vertical;
		
		// Cached objects
		private GameObject parentObject;
		private Vector3 originalRotation;
		private string tweenName;

	    public void Start()
	    {
	        // Assert that the object is properly set up
			AssertTrue(this.transform.parent != null, "this.transform.parent was null", "slots");

			this.parentObject = this.transform.parent.gameObject;
			this.originalRotation = parentObject.transform.rotation.eulerAngles;
			// The instance ID makes the tween name unique, so StopByName in OnDestroy stops only
			// this component's tween.
			this.tweenName = "flip_" + this.gameObject.GetInstanceID();

			Vector3 amount;

			// Any axis other than Horizontal, including Vertical, rotates around Y.
			switch (axis)
			{
				case FlipAxis.Horizontal:
					amount = new Vector3(360.0f, 0.0f, 0.0f);
					break;
				default:
					amount = new Vector3(0.0f, 360.0f, 0.0f);
					break;
			}
	
			// Rotate the parent object
			iTween.RotateAdd(this.parentObject, iTween.Hash(
														"name", this.tweenName, 
														"amount", amount, 
														"islocal", true, 
														"easeType", "easeInOutQuad",
														"loopType", "loop", 
														"time", durationInSeconds));
		}

		public void OnDestroy()
		{
			iTween.StopByName(this.tweenName);
			// Eases the parent back over 0.2 seconds to the Euler angles recorded at Start.
			iTween.RotateTo(this.parentObject, iTween.Hash("rotation", originalRotation, "islocal", true, "easeType", "easeInOutQuad", "loopType", "none", "time", 0.2f));
		}

	}
}
