using UnityEngine;
using System.Collections;

namespace Wellezo.Casino.Unity
{
	/// <summary>
	/// Pins the object's world position to desiredPositionWorld, setting it once at Start and again
	/// after every frame ends, so any movement made during the frame is undone.
	/// </summary>
	public class LockedPosition : Behavior
	{
		public Vector3 desiredPositionWorld;
	
		// Use this for initialization
		protected void Start ()
		{
			StartCoroutine(LockPosition());
		}

		protected IEnumerator LockPosition()
		{
			while(true)
			{
				transform.position = desiredPositionWorld;
				// Waiting for the end of the frame applies the position after other updates and
				// animation have run.
				yield return new WaitForEndOfFrame();
			}
		}

		protected void OnDestroy()
		{
			StopCoroutine(LockPosition());
		}
	
	}
}
