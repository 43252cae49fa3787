/*
 * A View whose Awake runs the base setup, then fixes its view depth at 300.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI
{
	public class BackgroundView : View
	{
		private const int Depth = 300;
		
		#region monobehaviour methods
		public override void Awake ()
		{
			base.Awake ();
			SetViewDepth(Depth);
		}
		#endregion	
	}
}
