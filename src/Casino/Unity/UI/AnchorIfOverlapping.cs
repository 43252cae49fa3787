using System.Collections;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI
{
	/// <summary>
	/// When the target watched by this component overlaps
	/// with the anchoring component, anchor it to the closest
	/// corner of the anchoring component. Otherwise, move
	/// it back to its original position. This script is
	/// useful for moving objects like preview buttons when
	/// they interfere with the chip tray.
	/// </summary>
	[RequireComponent(typeof(UIAnchor))]
	public class AnchorIfOverlapping : Behavior
	{
		#region private member objects
		// The lowest coordinate index for getting a corner from
		// an array of UIRect corners. 0 is the bottom left.
		private const int BottomLeft = 0;
		
		// The highest coordinate index for getting a corner from
		// an array of UIRect corners. 2 is the top right.
		private const int TopRight = 2;
		
		private UIAnchor myAnchor;	// Ie, the chip tray
		private Transform myTransform;	// Ie, the preview button
		private Transform targetTransform;	// Ie, the chip tray
		
		private UIRect myRect;
		private UIRect targetRect;
		
		private Vector3 startPosition;	// Where we started from in x,y
		
		private bool isBeingAnchored;
		private bool hasBeenDestroyed;
		#endregion
		
		#region private methods
		private void Awake ()
		{
			// The anchor's container is the object to keep clear of. The anchor starts disabled so
			// this object stays put until an overlap is found.
			myAnchor = this.gameObject.GetComponent<UIAnchor>();
			
			Behavior.AssertTrue(myAnchor != null, "this.myAnchor is null", "anchor");
			Behavior.AssertTrue(myAnchor.container != null, "this.myAnchor.container is null", "anchor");
			
			myTransform = this.transform;
			targetTransform = myAnchor.container.transform;
			
			myRect = this.GetComponent<UIRect>();
			targetRect = targetTransform.GetComponent<UIRect>();
			
			// This is the world position at Awake, before any anchoring, and it is where the
			// object returns once the overlap ends.
			startPosition = myTransform.position;
			isBeingAnchored = false;
			myAnchor.enabled = false;
			
			hasBeenDestroyed = false;
			
		}
		
		private void Start ()
		{
			StartCoroutine(AnchorCheck());
		}
		
		private void OnDestroy ()
		{
			hasBeenDestroyed = true;
		}
		
		private IEnumerator AnchorCheck ()
		{
			// Do this initial check if possible to make sure we're not placed on-screen where we're not wanted
			do
			{
				// Waiting for the end of the frame lets this frame's layout settle before the
				// bounds are read.
				yield return new WaitForEndOfFrame();
				
				// Checking stops for good once this object is destroyed or the container is gone.
				if (hasBeenDestroyed || myAnchor == null || myAnchor.container == null)
				{
					break;
				}
				
				// With runOnlyOnce set on the anchor, only a single check runs. Otherwise the
				// check repeats every frame.
				if (CheckIfShouldAnchor())
				{
					// Bounds are overlapping, so anchor this object
					myAnchor.enabled = true;
					isBeingAnchored = true;
				}
				else
				{
					// Bounds are not overlapping, so return this object
					// to its original position if it has moved previously
					if (isBeingAnchored)
					{
						var myPosition = this.myTransform.position;
						
						// Only x and y are restored, and z keeps its current value.
						myPosition.x = startPosition.x;
						myPosition.y = startPosition.y;
						
						myTransform.position = myPosition;
						myAnchor.enabled = false;
					}
					isBeingAnchored = false;
				}
			}
			while (!myAnchor.runOnlyOnce);
		}
		
		/// <summary>
		/// Check whether this component should anchor itself
		/// depending on whether its target is currently overlapping
		/// with its anchor container.
		/// </summary>
		private bool CheckIfShouldAnchor()
		{
			Bounds myBounds;
			Bounds targetBounds;
			
			// Each side uses its UIRect when it has one and otherwise falls back to the widget
			// bounds under its transform.
			if (myRect != null)
			{
				myBounds = GetBoundsFromUIRect(myRect);
			}
			else
			{
				myBounds = GetBoundsFromTransform(myTransform);
			}
			
			if (targetRect != null)
			{
				targetBounds = GetBoundsFromUIRect(targetRect);
			}
			else
			{
				targetBounds = GetBoundsFromTransform(targetTransform);
			}
			
			// Unity's Bounds.Intersects counts touching edges as overlapping.
			return myBounds.Intersects(targetBounds);
		}
		
		/// <summary>
		/// Gets the new bounds from a UIRect. We have to
		/// get the bounds this way, because the bounds
		/// provided by NGUI methods may not be updated.
		/// </summary>
		/// <returns>The bounds.</returns>
		/// <param name="rect">Rect.</param>
		private Bounds GetBoundsFromUIRect(UIRect rect)
		{
			Vector3[] corners = rect.worldCorners;
			Bounds bounds = new Bounds();
			
			bounds.SetMinMax(corners[BottomLeft], corners[TopRight]);
			
			return bounds;
		}
		
		private Bounds GetBoundsFromTransform(Transform trans)
		{
			return NGUIMath.CalculateAbsoluteWidgetBounds(trans);
		}
		#endregion
	}
}
