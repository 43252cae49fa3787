/*
 * Sends a configured event name to an assigned PlayMakerFSM whenever SendEvent is called; Start
 * asserts that both the FSM and the event name are set.
 */
using UnityEngine;

namespace Wellezo.Casino.UI
{
	public class MethodFSMDriver : Wellezo.Casino.Unity.Behavior
	{
		public PlayMakerFSM fsm;
		
		public string eventName = "Event";
		
		public void Start ()
		{	
			AssertTrue(this.fsm != null, "MethodFSMDriver was not given a target fsm. name={0}", this.name);
			AssertTrue(!string.IsNullOrEmpty(this.eventName), "MethodFSMDriver event name must not be null or empty. objectName={0}", this.name);
		}
				
		public void SendEvent()
		{
			this.fsm.SendEvent(this.eventName);
		}
	}
}
