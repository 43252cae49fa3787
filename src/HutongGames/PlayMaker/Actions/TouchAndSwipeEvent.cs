/*
 * Watches touches on a target that has a collider and sends one of four swipe events. A touch that
 * begins on the target, found by raycasting from the main camera, records its start position. When
 * that touch ends, its travel is compared with a threshold scaled by the screen diagonal, and its
 * direction picks the event. The action keeps running each frame and finishes only if there is no
 * main camera.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Wellezo.Casino.Unity.Playmaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Device)]
	[Tooltip("Sends events when an object is touched and then a swipe is performed. Optionally filter by a fingerID. NOTE: Uses the MainCamera!")]
	public class TouchAndSwipeEvent : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(Collider))]
		[Tooltip("The Game Object to detect touches on.")]
		public FsmOwnerDefault gameObject;

		[Tooltip("How far from the camera is the Game Object pickable.")]
		[RequiredField]
		public FsmFloat pickDistance;

		[Tooltip("Only detect touches that match this fingerID, or set to None.")]
		public FsmInt fingerId;

		[Tooltip("How far a touch has to travel to be considered a swipe. Uses normalized distance (e.g. 1 = 1 screen diagonal distance). Should generally be a very small number.")]
		public FsmFloat minSwipeDistance;

		[Tooltip("Event to send when swipe left detected.")]
		[ActionSection("Events")]
		public FsmEvent swipeLeftEvent;

		[Tooltip("Event to send when swipe right detected.")]
		public FsmEvent swipeRightEvent;

		[Tooltip("Event to send when swipe up detected.")]
		public FsmEvent swipeUpEvent;

		[Tooltip("Event to send when swipe down detected.")]
		public FsmEvent swipeDownEvent;

		/// <summary>
		/// Set when a touch begins on the target and cleared when it ends or is canceled, so only
		/// touches that start on the target count.
		/// </summary>
		private bool touchStarted;

		private float screenDiagonalSize;

		private float minSwipeDistancePixels;

		private Vector2 touchStartPos;

		public override void OnEnter()
		{
			// For example, 1920x1080 gives a diagonal of about 2203 pixels, so the default of 0.1
			// needs a swipe longer than about 220 pixels. The threshold is computed once on each
			// state entry.
			this.screenDiagonalSize = Mathf.Sqrt((float)(Screen.width * Screen.width + Screen.height * Screen.height));
			this.minSwipeDistancePixels = this.minSwipeDistance.Value * this.screenDiagonalSize;
		}

		public override void Reset()
		{
			this.gameObject = null;
			this.pickDistance = 100f;
			this.minSwipeDistance = 0.1f;
			// UseVariable with no variable leaves fingerId as None, so touches from any finger are
			// accepted.
			this.fingerId = new FsmInt
			{
				UseVariable = true
			};
			this.swipeLeftEvent = null;
			this.swipeRightEvent = null;
			this.swipeUpEvent = null;
			this.swipeDownEvent = null;
			this.touchStarted = false;
		}

		public override void OnUpdate()
		{
			if (Camera.main == null)
			{
				FSMUtilities.LogErrorWithContext(this, "No MainCamera defined!");
				base.Finish();
			}
			else
			{
				if (Input.touchCount <= 0)
				{
					return;
				}
				GameObject ownerDefaultTarget = Fsm.GetOwnerDefaultTarget(this.gameObject);
				if (ownerDefaultTarget == null)
				{
					return;
				}
				// Matching touches are scanned in order, and handling stops at the first one that
				// begins on the target or ends a started swipe.
				Touch[] touches = Input.touches;
				for (int i = 0; i < touches.Length; i++)
				{
					Touch touch = touches[i];
					if (this.fingerId.IsNone || touch.fingerId == this.fingerId.Value)
					{
						switch (touch.phase)
						{
						case TouchPhase.Canceled:
							this.touchStarted = false;
							break;
						case TouchPhase.Ended:
							if (this.touchStarted)
							{
								this.TestForSwipeGesture(touch);
								this.touchStarted = false;
								return;
							}
							break;
						case TouchPhase.Began:
						{
							Vector2 position = touch.position;
							RaycastHit raycastHit;
							// When nothing is hit, the RaycastHit keeps its default null
							// transform, and the check below treats that as a miss.
							Physics.Raycast(Camera.main.ScreenPointToRay(position), out raycastHit, this.pickDistance.Value);
							if (raycastHit.transform != null && raycastHit.transform.gameObject == ownerDefaultTarget)
							{
								this.touchStartPos = touch.position;
								this.touchStarted = true;
								return;
							}
							break;
						}
						}
					}
				}
			}
		}

		private void TestForSwipeGesture(Touch touch)
		{
			Vector2 position = touch.position;
			if (Vector2.Distance(position, this.touchStartPos) > this.minSwipeDistancePixels)
			{
				float deltaY = position.y - this.touchStartPos.y;
				float deltaX = position.x - this.touchStartPos.x;
				// 57.29578 converts radians to degrees. Atan2(deltaX, deltaY) measures the angle
				// clockwise from straight up.
				float angle = 57.29578f * Mathf.Atan2(deltaX, deltaY);
				// Subtracting 45 moves the sector edges to the diagonals. Up gives 0 then 315,
				// right gives 90 then 45, down gives 180 then 135, and left gives -90 then 225.
				angle = (360f + angle - 45f) % 360f;
				if (angle < 90f)
				{
					base.Fsm.Event(this.swipeRightEvent);
				}
				else if (angle < 180f)
				{
					base.Fsm.Event(this.swipeDownEvent);
				}
				else if (angle < 270f)
				{
					base.Fsm.Event(this.swipeLeftEvent);
				}
				else
				{
					base.Fsm.Event(this.swipeUpEvent);
				}
			}
		}
	}
}
