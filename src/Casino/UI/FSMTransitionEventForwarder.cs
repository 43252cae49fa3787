/*
 * Forwards screen transition on and off calls as named events to the PlayMakerFSM on the same
 * GameObject, which is looked up once in Start.
 */
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.UI
{
	public class FSMTransitionEventForwarder: Behavior
	{

		private const string TransitionOnEvent = "zyScreenTransitionOn";		
		private const string TransitionOffEvent = "zyScreenTransitionOff";
		
		private PlayMakerFSM fsm;
		
		public void Start()
		{
			this.fsm = gameObject.GetComponent<PlayMakerFSM>();
			
			// A missing FSM is logged here, and both transition methods then do nothing.
			if (this.fsm == null)
			{
				Log.instance.Error(gameObject.name + " does not have an FSM attached. Either add a FSM or remove FSMTransitionOnEventForwarder script.");
			}
		}
		
		private void TransitionOn()
		{
			if (this.fsm != null)
			{
				this.fsm.Fsm.Event(TransitionOnEvent);
			}
		}
		
		private void TransitionOff()
		{
			if (this.fsm != null)
			{
				this.fsm.Fsm.Event(TransitionOffEvent);
			}
		}
	}
}
