using UnityEngine;


namespace Wellezo.Casino.Unity
{
	/// <summary>
	/// Rescales objects to look roughly the same even if the screen aspect ratio has changed
	/// </summary>
	public class AspectRatioScaler : Behavior
	{	
		[Tooltip("What transforms to apply the scale to")]
		public Transform[] objectsToScale;
	
		[Tooltip("Scaling will occur if the screen aspect ratio is less than this value")]
		public float aspectRatioThreshold = 1.45f;
		
		#region monobehaviour methods
		public void Awake ()
		{
			ApplyScales ();
		}
		#endregion
		#region private methods
		private void ApplyScales ()
		{
			// For example, 4:3 (1.33) against 1.45 gives a scale of 0.92. At or above the
			// threshold, nothing changes.
			float activeAspectRatio = (float)Screen.width/ (float)Screen.height;
			
			if (activeAspectRatio < aspectRatioThreshold)
			{
				// In the event of aspectRatioThreshold = 1.5, we'd scale the activeAspectRatio is say 2:3
				float scale = activeAspectRatio / aspectRatioThreshold;
				UpdateScales (scale);
			}
		}
		
		private void UpdateScales (float scale)
		{			
			Vector3 scaleAmount = new Vector3(scale, scale, scale);
				
			foreach (Transform trans in objectsToScale)
			{
				if(trans != null)
				{
					// This multiplies the existing scale once, in Awake, so later resolution
					// changes are not followed.
					trans.localScale = Vector3.Scale (trans.localScale, scaleAmount);
				}
			}
		}
		#endregion
	}
}
