/*
 * Sends SetLineActiveSilently with true to every pay line that the sibling PayLineGenerator
 * builds, whether the lines already exist at Start or arrive later through its PayLinesInitialized
 * event.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Slots.Common.UI
{
	[RequireComponent(typeof(PayLineGenerator))]
	public class PayLineDisplayEffect : Behavior
	{
		private PayLineGenerator generator;

		private void Start()
		{
			generator = GetComponent<PayLineGenerator>();
			generator.PayLinesInitialized += OnPayLinesInitialized;

			// Lines built before this Start ran would otherwise be missed, because the event has
			// already fired for them.
			if (generator.payLines != null && generator.payLines.Count > 0)
			{
				OnPayLinesInitialized(generator.payLines);
			}
		}

		private void OnPayLinesInitialized(List<PayLine> payLines)
		{
			foreach (var payLine in payLines)
			{
				// Objects without a receiver for this message are skipped quietly.
				payLine.gameObject.SendMessage("SetLineActiveSilently", true, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
