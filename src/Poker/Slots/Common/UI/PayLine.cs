/*
 * Base component for one pay line that turns changes in the subclass's isLineActive into Activated
 * and Deactivated events, checked once per frame in Update. PayOut, Display and Hide let other
 * components raise PayingOut, Displayed and Stopped, and animations subscribe to these to decide
 * what to draw. The node layout is read from the assigned model on every access to nodes.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Slots.Common.Model;
using Wellezo.Poker.Slots.Common.Smartfox.Packets.Response;

namespace Wellezo.Poker.Slots.Common.UI
{
	public abstract class PayLine : Behavior
	{
		/// <summary>
		/// Each event starts with an empty handler, so raising it works even with no subscribers.
		/// </summary>
		public event ActivatedHandler Activated = () => {};
		public event DeactivatedHandler Deactivated = () => {};
		public event PayingOutHandler PayingOut = () => {};
		public event DisplayHandler Displayed = () => {};
		public event StoppedHandler Stopped = payline => {};

		public int numRows;
		public int numColumns;

		protected bool previouslyActive;

		private PayLineModel internalModel;

		protected abstract bool isLineActive { get; }

		public PayLineModel model
		{
			get { return internalModel; }
			set { internalModel = value; }
		}
		
		public List<PayLineNode> nodes
		{
			// Recomputed from the model on each read, sized by numRows and numColumns as set by
			// whoever creates the line.
			get { return model.GetNodes(numRows, numColumns); }
		}

		public delegate void ActivatedHandler();
		public delegate void DeactivatedHandler();
		public delegate void PayingOutHandler();
		public delegate void DisplayHandler();
		public delegate void StoppedHandler(PayLine payline);

		#region Monobehavior Lifecycle
		protected virtual void OnDestroy()
		{
			model = null;
		}
		#endregion

		#region Update Methods

		public void Update()
		{
			// Edge detection: the events fire only on a false-to-true or true-to-false change, not
			// on every frame the line stays active.
			if (!previouslyActive && isLineActive)
			{
				Activated();
			}
			else if (previouslyActive && !isLineActive)
			{
				Deactivated();
			}

			previouslyActive = isLineActive;
		}

		public void PayOut()
		{
			// Inactive lines ignore payout requests, so no PayingOut listener runs for them.
			if (isLineActive)
			{
				PayingOut();
			}
		}

		public void Hide()
		{
			// Passes this line so that a listener such as PayLineHandler can unsubscribe from the
			// right instance.
			if (Stopped != null) { Stopped(this); }
		}

		public void Display()
		{
			if (Displayed != null) { Displayed(); }
		}
		#endregion
	}
}
