/*
 * View that sets its own depth to 0 in Awake, right after the base view's Awake.
 */
using Wellezo.Casino.Unity;
using UnityEngine;
using Wellezo.Casino.Unity.UI;

namespace Wellezo.Poker.Slots.Common.UI
{
	public class OverlayAnimationView : View 
	{
		private const int Depth = 0;
		
		public override void Awake()
		{
			base.Awake();			
			this.SetViewDepth(Depth);
		}
	}
}
