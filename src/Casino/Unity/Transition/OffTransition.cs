using UnityEngine;

namespace Wellezo.Casino.Unity.Transition
{	
	/// <summary>
	/// Fire off when something should transition off screen
	/// </summary>
	public class OffTransition : Transition
	{
		private Animation animationComponent;
		private ParticleSystem particleSysComponent;
		
		/// <summary>
		/// Components are looked up once here. Either may be missing, and TransitionOff stops only
		/// the ones that exist.
		/// </summary>
		public void Awake ()
		{
			animationComponent = GetComponent<Animation>();
			particleSysComponent = GetComponent<ParticleSystem>();
		}
		
		/// <summary>
		/// Performs the off transition.
		/// </summary>
		public override void Perform ()
		{
			TransitionOff();
		}
		
		public void TransitionOff ()
		{
			if (animationComponent != null)
			{
				animationComponent.Stop();
			}
			
			if (particleSysComponent != null)
			{
				particleSysComponent.Stop ();
			}
		}
	}
}
