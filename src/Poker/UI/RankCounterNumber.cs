using System.Collections;
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.UI
{
	/// <summary>
	/// One digit slot. The label scrolls out past one target and back in from the opposite one.
	/// </summary>
	public class RankCounterNumber : Behavior
	{
		[RequireField] public UILabel numberLabel;
		[RequireField] [SerializeField] private GameObject topTarget;
		[RequireField] [SerializeField] private GameObject midTarget;
		[RequireField] [SerializeField] private GameObject bottomTarget;

		/// <summary>
		/// Increments a number label to another by scrolling it in the delta direction.
		/// </summary>
		/// <param name="delta"> The difference between the numbers; its sign gives the scroll direction. </param>
		public IEnumerator Increment(int delta, string next, float duration)
		{
			//If delta is zero, end early
			if (delta == 0)
			{
				yield break;
			}

			// A negative delta scrolls out through the top and back in from the bottom. A positive
			// delta does the reverse.
			var firstTarget = (delta < 0) ? topTarget : bottomTarget;
			var secondTarget = (delta < 0) ? bottomTarget : topTarget;
			// Each half of the scroll takes half of the step duration.
			yield return StartCoroutine(MoveOverSeconds(firstTarget, duration / 2f));

			// The label jumps to the far side and changes text while out of view, so the new digit
			// slides in.
			numberLabel.transform.position = secondTarget.transform.position;
			numberLabel.text = next;
			yield return StartCoroutine(MoveOverSeconds(midTarget, duration / 2f));
		}

		private IEnumerator MoveOverSeconds(GameObject endTarget, float duration)
		{
			float elapsedTime = 0;
			var startingPos = numberLabel.transform.position;
			// A zero or negative duration skips the loop and snaps straight to the target.
			while (elapsedTime < duration)
			{
				numberLabel.transform.position = Vector3.Lerp(
					startingPos, endTarget.transform.position, elapsedTime / duration);
				elapsedTime += Time.deltaTime;
				yield return null;
			}
			// The last lerp fraction is below 1, so this snap ensures the label ends exactly on
			// the target.
			numberLabel.transform.position = endTarget.transform.position;
		}
	}
}
