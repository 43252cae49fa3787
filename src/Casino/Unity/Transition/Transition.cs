using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.Unity.Transition
{
	public abstract class Transition : Behavior 
	{	
		/// <summary>
		/// If true, the ScreenManager will wait until this GameObject transition's animation is complete 
		/// before doing the next screen transition
		/// </summary>
		public bool MustFinishBeforeScreenTransition;
		
		public abstract void Perform();
		
		private void RegisterWithScreenManager ()
		{
			// Only transitions flagged MustFinishBeforeScreenTransition register, so the
			// ScreenManager waits on those alone. Unregistering checks the same flag.
			if (MustFinishBeforeScreenTransition)
			{
				BehaviorSingleton<ScreenManager>.instance.RegisterTransitionToFinish(this);
			}
		}
		
		private void UnregisterWithScreenManager ()
		{
			if (MustFinishBeforeScreenTransition)
			{
				BehaviorSingleton<ScreenManager>.instance.UnregisterTransitionToFinish(this);
			}
		}
	}
}
