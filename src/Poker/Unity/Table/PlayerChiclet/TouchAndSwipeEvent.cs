using UnityEngine;

namespace Wellezo.Poker.Unity.Table.PlayerChiclet
{
	/// <summary>
	/// Component form of the PlayMaker TouchAndSwipeEvent action, for scripts that add it by code
	/// (InnerPlayerChiclet): a touch that begins on this object's collider and ends further away than
	/// minSwipeDistance (a fraction of the screen diagonal) raises the event of its direction.
	/// </summary>
	public class TouchAndSwipeEvent : MonoBehaviour
	{
		public delegate void SwipeEventHandler();

		public event SwipeEventHandler swipeLeft;
		public event SwipeEventHandler swipeRight;
		public event SwipeEventHandler swipeUp;
		public event SwipeEventHandler swipeDown;

		/// <summary>
		/// How far from the camera the object can be picked.
		/// </summary>
		public float pickDistance = 100f;

		/// <summary>
		/// Normalized distance a touch has to travel to count as a swipe (1 = one screen diagonal).
		/// </summary>
		public float minSwipeDistance = 0.1f;

		private bool touchStarted;
		private int touchFingerId;
		private Vector2 touchStartPos;

		void Update()
		{
			if (Input.touchCount <= 0 || Camera.main == null)
			{
				return;
			}

			Touch[] touches = Input.touches;
			for (int i = 0; i < touches.Length; i++)
			{
				Touch touch = touches[i];
				switch (touch.phase)
				{
				case TouchPhase.Began:
					if (!touchStarted && IsTouchOnThisObject(touch.position))
					{
						touchStartPos = touch.position;
						touchFingerId = touch.fingerId;
						touchStarted = true;
					}
					break;
				case TouchPhase.Canceled:
					if (touchStarted && touch.fingerId == touchFingerId)
					{
						touchStarted = false;
					}
					break;
				case TouchPhase.Ended:
					if (touchStarted && touch.fingerId == touchFingerId)
					{
						touchStarted = false;
						TestForSwipeGesture(touch.position);
					}
					break;
				}
			}
		}

		private bool IsTouchOnThisObject(Vector2 position)
		{
			RaycastHit raycastHit;
			Physics.Raycast(Camera.main.ScreenPointToRay(position), out raycastHit, pickDistance);
			return raycastHit.transform != null && raycastHit.transform.gameObject == gameObject;
		}

		private void TestForSwipeGesture(Vector2 position)
		{
			// The threshold is taken at the current resolution, e.g. 0.02 at 1920x1080 is about 44 pixels.
			float screenDiagonalSize = Mathf.Sqrt((float)(Screen.width * Screen.width + Screen.height * Screen.height));
			if (Vector2.Distance(position, touchStartPos) <= minSwipeDistance * screenDiagonalSize)
			{
				return;
			}

			// Angle clockwise from screen up, shifted by 45 and wrapped into [0, 360) so that each
			// 90-degree sector is centred on an axis: right, down, left, up.
			float angle = 57.29578f * Mathf.Atan2(position.x - touchStartPos.x, position.y - touchStartPos.y);
			angle = (360f + angle - 45f) % 360f;
			SwipeEventHandler handler;
			if (angle < 90f)
			{
				handler = swipeRight;
			}
			else if (angle < 180f)
			{
				handler = swipeDown;
			}
			else if (angle < 270f)
			{
				handler = swipeLeft;
			}
			else
			{
				handler = swipeUp;
			}

			if (handler != null)
			{
				handler();
			}
		}
	}
}
