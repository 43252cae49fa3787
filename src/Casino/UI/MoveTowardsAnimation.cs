using UnityEngine;
using System.Collections;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.UI
{
	/// <summary>
	/// Generic Script in charge of animating the movement of an object ( target ) towards a specified destination
	/// Animation can be started by other scripts or by using the StartAnimation method
	/// </summary>
	public class MoveTowardsAnimation : Wellezo.Casino.Unity.Behavior
	{
		public GameObject target;
		public GameObject destination;
        /// <summary>
        /// Used as the duration of the move in seconds, not as a rate: with 2, the full distance
        /// takes 2 seconds.
        /// </summary>
        public float speed = 0f;
		
		/// <summary>
		/// Starts coroutine that will handle the animation
		/// Call this method to start the animation.
		/// </summary>
		public void StartAnimation()
		{
			if(destination != null)
			{
				// Start and end positions are captured now, so moving the destination afterwards
				// does not change the path.
				StartCoroutine( this.Animate( target.transform, target.transform.position, destination.transform.position, speed) );	
			}
		}
		
		/// <summary>
		/// Responsible for animating the movement, by lerping the position.
		/// </summary>
		private IEnumerator Animate( Transform thisTransform, Vector3 startPos, Vector3 endPos, float time ) {

			float i = 0.0f;
			float rate = 1.0f / time;
			// Lerp clamps its factor at 1, so an overshoot on the last frame still lands exactly
			// on the end position.
			while ( i < 1.0f ) {
				i += Time.deltaTime * rate;
				thisTransform.position = Vector3.Lerp(startPos, endPos, i);
				yield return null;
			}

		}
	}
}
