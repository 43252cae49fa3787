/*
 * Shows or hides listed objects, and enables or disables listed behaviours, when the table
 * greeting's visibility changes. With matchTableGreetingDisplay off, the targets take the opposite
 * state. The greeting text itself is ignored.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Poker.Unity.Table
{
	public class TableGreetingDisplayListener : Behavior, ITableGreetingReceiver
	{
		public bool matchTableGreetingDisplay;
		public List<GameObject> targetObjects = new List<GameObject>();
		public List<MonoBehaviour> targetBehaviors = new List<MonoBehaviour>();
		
		public void DisplayTableGreetingText(bool displayed)
		{
			bool enable = matchTableGreetingDisplay ? displayed : !displayed;
			
			foreach (GameObject targetObject in targetObjects)
			{
				targetObject.SetActive(enable);
			}
			
			foreach (MonoBehaviour targetBehavior in targetBehaviors)
			{
				targetBehavior.enabled = enable;
			}
		}
		
		public void SetTableGreetingText(string text)
		{
		}
	
	}
}
