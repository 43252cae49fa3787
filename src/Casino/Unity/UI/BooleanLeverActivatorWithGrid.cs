/*
 * Adds a grid re-layout to the lever-driven show and hide.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Core.Util;
using Wellezo.Casino.Unity.UI.CustomColor;

namespace Wellezo.Casino.Unity.UI
{
	public class BooleanLeverActivatorWithGrid : BooleanLeverActivator
	{
		[SerializeField]
		[RequireField]
		private UIGrid gridComponent;
		
		#region Called by other scripts
		
		protected override void CheckLever()
		{
			base.CheckLever ();
			// Runs after the base call so the grid lays out the new set of active children.
			this.gridComponent.Reposition ();
		}
		
		#endregion
	}
}
