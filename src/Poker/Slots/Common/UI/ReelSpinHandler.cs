/*
 * Drives the child ReelSpinner components through a spin. It starts them one after another, stops
 * each at the reel position given in the model's spin response, and sends "ReelsStarted" and
 * "ReelsStopped" to the state machine. The stop coroutines subscribe to each spinner's
 * OnReelStopped event and count the callbacks, broadcasting once every spinner has stopped. The
 * anticipation variant waits anticipationDelay before the last reel and changes its speed. Start
 * collects the spinners, so the other methods need Start to have run.
 */
using System.Collections;
using System.Collections.Generic;

using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Slots.Common.Model;
using Wellezo.Poker.Slots.Common.Smartfox.Packets.Response;

using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI
{
	public class ReelSpinHandler : SlotsBehavior, ISpinHandler
	{
		public PlayMakerFSM spinHandlerFsm;
		/// <summary>
		/// Held in GetComponentsInChildren order; spinner i is stopped at spinResponse.reels[i].
		/// </summary>
		private ReelSpinner[] spinners;
		/// <summary>
		/// Indices into spinners, read by CheckAnticipation.
		/// </summary>
		public System.Collections.Generic.List<int> anticipationReels;
		/// <summary>
		/// Reset in HandleSpinReels and incremented once per stopped spinner.
		/// </summary>
		int numStoppedSpinners = 0;
		float anticipationDelay = 0f;
		float anticipationSpeedMultiplier = 1f;

		public bool isSpinning
		{
			get
			{
				for (int i = 0, count = this.spinners.Length; i < count; ++i)
				{
					if (this.spinners[i].isSpinning == true)
					{
						return true;
					}
				}

				return false;
			}
		}

		public override void Start()
		{
			base.Start();

			Behavior.AssertTrue(
				this.spinHandlerFsm != null,
				"this.spinHandlerFsm was null",
				"slots", "reel", "FSM"
			);

			this.spinners = GetComponentsInChildren<ReelSpinner>();
		}

		/// <summary>
		/// Applies to every spinner; during an anticipation stop the last reel's multiplier is
		/// changed again.
		/// </summary>
		public void SetSpinSpeedMultiplier(float mult)
		{
			for (int i = 0; i < this.spinners.Length; i++)
			{
				spinners[i].reelSpeedMultiplier = mult;
			}
		}

		public void SetAnticipationDelay(float delay)
		{
			anticipationDelay = delay;
		}

		public void SetAnticipationSpeedMultiplier(float mult)
		{
			anticipationSpeedMultiplier = mult;
		}

		/// <summary>
		/// Needs at least one entry, because the first index is read before any check. The loop
		/// stops at Count-1, and the first entry is compared with its own name. Example: with
		/// {0,1,2}, reels 0 and 1 must both have a bonus with reel 0's bonusName, and reel 2 is not
		/// read.
		/// </summary>
		public bool CheckAnticipation()
		{
			string prevName = spinners[anticipationReels[0]].container.bonusName;
			for (int i = 0; i < anticipationReels.Count-1; i++)
			{
				int reel = anticipationReels[i];
				if (spinners.Length <= reel || !spinners[reel].container.hasBonus || prevName != spinners[reel].container.bonusName)
				{
					return false;
				}
				prevName = spinners[reel].container.bonusName;
			}
			return true;
		}

		/// <summary>
		/// The coroutine waits before each reel, including the first. Example: with a delay of 0.2
		/// and five reels, the reels start at 0.2, 0.4, 0.6, 0.8 and 1.0 seconds, then
		/// "ReelsStarted" is sent.
		/// </summary>
		public void SpinReels(float inDelay)
		{
			StartCoroutine("HandleSpinReels", inDelay);
		}

		public void StopReels(float inDelay)
		{
			// AnticipationStopReels has no such check.
			if (this.stateMachine.slotMachineModel.spinResponse == null)
			{
				return; // Already in the process of Shutting Down
			}

			StartCoroutine("HandleStopReels", inDelay);
		}

		public void AnticipationStopReels(float inDelay)
		{
			StartCoroutine("HandleAnticipationStopReels", inDelay);
		}

		IEnumerator HandleSpinReels(float reelSpinDelay)
		{
			this.numStoppedSpinners = 0;

			for (int x = 0; x < this.spinners.Length; x++)
			{
				yield return new WaitForSeconds(reelSpinDelay);
				this.spinners[x].StartReel();
			}

			this.stateMachine.BroadcastFSMEvent("ReelsStarted");
		}

		IEnumerator HandleStopReels(float reelStopDelay)
		{
			// The response is read once. Its reels list must have at least as many entries as
			// there are spinners.
			SlotsSpin spinResponse = this.stateMachine.slotMachineModel.spinResponse;

			for (int i = 0; i < this.spinners.Length; i++)
			{
				SlotsReel reelInfo = spinResponse.reels[i];

				// Subscribing before StopReelAtIndex ensures a stop reported during the call is
				// still counted.
				this.spinners[i].OnReelStopped += OnReelsStopped;
				this.spinners[i].StopReelAtIndex(reelInfo.position);

				// Also waits after the last reel, but nothing follows in the coroutine.
				yield return new WaitForSeconds(reelStopDelay);
			}
		}

		IEnumerator HandleAnticipationStopReels(float reelStopDelay)
		{
			SlotsSpin spinResponse = this.stateMachine.slotMachineModel.spinResponse;

			for (int i = 0; i < this.spinners.Length; i++)
			{
				SlotsReel reelInfo = spinResponse.reels[i];

				this.spinners[i].OnReelStopped += OnReelsStopped;
				this.spinners[i].StopReelAtIndex(reelInfo.position);

				// The second-to-last reel. Example with five reels: after reel 3 is told to stop,
				// the wait before reel 4 becomes anticipationDelay. When reel 3 reports stopped,
				// reel 4's speed is changed.
				if (i == this.spinners.Length - 2)
				{
					reelStopDelay = anticipationDelay;
					this.spinners[i].OnReelStopped += OnAnticipationStop;
				}

				yield return new WaitForSeconds(reelStopDelay);
			}
		}

		void OnAnticipationStop(ReelSpinner spinner)
		{
			spinner.OnReelStopped -= OnAnticipationStop;
			// The container's reelId is treated as the spinner index, so reelId + 1 is the next
			// reel.
			spinners[spinner.container.reelId + 1].reelSpeedMultiplier = anticipationSpeedMultiplier;
		}

		private void OnReelsStopped(ReelSpinner spinner)
		{
			// Each spinner unsubscribes itself, so a stop pass counts each spinner once.
			// "ReelsStopped" fires when the count reaches the spinner count, and the lock keeps
			// the increment and the comparison together.
			spinner.OnReelStopped -= OnReelsStopped;
			lock (this.spinners)
			{
				++this.numStoppedSpinners;
				if (this.numStoppedSpinners == this.spinners.Length)
				{
					this.stateMachine.BroadcastFSMEvent("ReelsStopped");
				}
			}
		}
	}
}
