/*
 * Sends the configured event name to the assigned PlayMaker FSM when SendEvent is called.
 */
using System;

namespace Wellezo.Poker.UI
{
   public class SendEventToPlaymaker : Wellezo.Casino.Unity.Behavior
   {
	public PlayMakerFSM myFsm;
	public String eventName;
	
	public void SendEvent(){
		myFsm.SendEvent(eventName);
	}
   }
}
