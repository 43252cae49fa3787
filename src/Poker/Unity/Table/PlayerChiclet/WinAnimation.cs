using Wellezo.Casino;
using Wellezo.Casino.Unity;

using UnityEngine;

using DarkTonic.MasterAudio;

namespace Wellezo.Poker.Unity.Table.PlayerChiclet
{
	///Helper component that can run animation for a chiclet but automatically verify the ref exists, rather than
	/// having to keep forever checking if(refExists) refExists.Play()
	/// in every piece of code that wants to play an animation effect.
	public class WinAnimation : Behavior
	{
		public Animation[] animations;
		public ParticleSystem[] particleSystems;
		public string[] masterAudioSoundGroups;

		/// <summary>
		/// Play the animations and activate the particles
		/// </summary>
		public void Play()
		{
			// Null entries are logged and skipped so the remaining effects still play.
			if (animations != null)
			{
				foreach (Animation turn in animations)
				{
					if (turn != null)
					{
						turn.Play();	
					}
					else
					{
						Singleton<Log>.instance.Error("Null animation entry found for WinAnimation");	
					}
				}
			}

			if (particleSystems != null)
			{
				foreach (ParticleSystem turn in particleSystems)
				{
					if (turn != null)
					{
						turn.Play();
					}
					else
					{
						Singleton<Log>.instance.Error("Null particle system entry found for WinAnimation");	
					}
				}
			}

			if (masterAudioSoundGroups != null)
			{
				foreach (string turn in masterAudioSoundGroups)
				{
					// Null or empty sound group names are skipped without a log.
					if(!string.IsNullOrEmpty(turn))
					{
						MasterAudio.PlaySound(turn);
					}
				}
			}
		}

		/// <summary>
		/// Stop the animations and deactivate the particles
		/// </summary>
		public void Stop()
		{
			// Stop skips null entries silently, since Play already logged them.
			if (animations != null)
			{
				foreach (Animation turn in animations)
				{
					if (turn != null)
					{
						turn.Stop();
					}
				}
			}

			if (particleSystems != null)
			{
				foreach (ParticleSystem turn in particleSystems)
				{
					if (turn != null)
					{
						turn.Stop();
					}
				}
			}

			if (masterAudioSoundGroups != null)
			{
				foreach (string turn in masterAudioSoundGroups)
				{
					if(!string.IsNullOrEmpty(turn))
					{
						// This stops every playing instance of the group, including ones not
						// started by this component.
						DarkTonic.MasterAudio.MasterAudio.StopAllOfSound(turn);
					}
				}
			}
		}
	}
}
