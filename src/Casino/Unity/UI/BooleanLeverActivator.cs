/*
 * Shows one set of GameObjects and hides another according to a boolean lever, which is read once
 * in Awake and treated as false when absent. CheckLever passes the two arrays to Apply in the
 * order that activates the matching set.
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
	public class BooleanLeverActivator : Behavior
	{
		[RequireField]
		[SerializeField]
		protected string lever;
		
		[SerializeField]
		private GameObject[] enableIfTrue;
		
		[SerializeField]
		private GameObject[] enableIfFalse;
		
		#region Protected Methods
		
		protected virtual void Awake()
		{
			CheckLever();
		}
		
		#endregion
		
		#region Public Methods
		
		/// <summary>
		/// Null entries are skipped. An object listed in both arrays ends up inactive because
		/// disabling runs second.
		/// </summary>
		private void Apply( GameObject[] toEnable , GameObject[] toDisable )
		{
			for( int i = 0; i < toEnable.Length; i++ )
			{
				if( null != toEnable[i] )
				{
					toEnable[i].SetActive (true);
				}
			}
			
			for( int i = 0; i < toDisable.Length; i++ )
			{
				if( null != toDisable[i] )
				{
					toDisable[i].SetActive (false);
				}
			}
		}
		
		protected virtual void CheckLever()
		{
			if( CasinoApp.instance.levers.Get<bool>(this.lever, false) )
			{
				this.Apply(this.enableIfTrue, this.enableIfFalse);
			}
			else
			{
				this.Apply(this.enableIfFalse, this.enableIfTrue);
			}
		}
		
		#endregion
	}
}
