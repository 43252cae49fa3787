using UnityEngine;

namespace Wellezo.Casino.Unity.Transition
{	
	/// <summary>
	/// Fires off when something should take on center screen
	/// </summary>
	public class OnTransition : Transition
	{
		private Animation animationComponent;
		private ParticleSystem particleSysComponent;
		
		/// <summary>
		/// Components are looked up once here. Either may be missing, and TransitionOn plays only
		/// the ones that exist, starting the Animation's default clip.
		/// </summary>
		public void Awake ()
		{
			animationComponent = GetComponent<Animation>();
			particleSysComponent = GetComponent<ParticleSystem>();
		}
		
		/// <summary>
		/// Performs the on transition.
		/// </summary>
		public override void Perform()
		{
			TransitionOn();
		}
		
		public void TransitionOn ()
		{
			if (animationComponent != null)
			{
				animationComponent.Play();
			}
			
			if (particleSysComponent != null)
			{
				particleSysComponent.Play ();
			}
		}
	}
}
