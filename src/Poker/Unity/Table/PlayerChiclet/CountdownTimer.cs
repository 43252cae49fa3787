namespace Wellezo.Poker.Unity.Table.PlayerChiclet
{
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;

/// <summary>
/// Plays the countdown clip so that one run lasts the whole turn, rescaling the clip speed to the
/// countdown length and seeking to the time already elapsed.
/// </summary>
public class CountdownTimer : Behavior
{
	public const string Channel				= "CountdownTimer";
	public const string AnimationName		= "CountDownAnimation";
	public const float CountdownAmountNotSet= -1.0f;

	private float baseAnimationSpeed;
	private float lastCountdownAmount		= CountdownAmountNotSet;
	private Animation animationComponent;
	
	public void Awake()
	{
		animationComponent = GetComponent<Animation>();
		Behavior.AssertTrue(animationComponent != null, "CountdownTimer missing an animation component");
		Behavior.AssertTrue(animationComponent[AnimationName] != null, "Countdown Timer: Expecting animation with name {0}, but it could not be found", AnimationName);

		// Children start hidden and only appear once a countdown starts.
		StopCountdown();
	}

	public void StartNewCountdown(float countdownAmount, float timeElapsed)
	{
		AnimationState state = animationComponent[AnimationName];
		
		if(state == null)
		{
			Log.instance.Error("Countdown Timer: Expecting animation with name {0}, but it could not be found", AnimationName);
			return;
		}

		// Speed is recalculated only when the countdown length changes; repeated calls with the
		// same amount just seek.
		if(lastCountdownAmount != countdownAmount)
		{
			// store the base speed of this countdown when we first start, knowing the bi has this set to the full turn time
			if (baseAnimationSpeed <= 0.0f)
			{
				baseAnimationSpeed = animationComponent[AnimationName].speed;
			}

			// convert the passed in countdown time into what the corresponding speed the animation should run at
			float animationLengthAtNewSpeed = countdownAmount;
			float newAnimationSpeed;
			if (animationLengthAtNewSpeed > 0.0f)
			{
				// For example, a clip of length 1 with base speed 1 and a countdown of 20 gives
				// speed 0.05, so the clip takes 20 to play through.
				newAnimationSpeed = (state.length / animationLengthAtNewSpeed);
			}
			else
			{
				// speed can't be 0 so just set to default speed since anim will immediately finish after updating properties below
				newAnimationSpeed = baseAnimationSpeed;
			}
			state.speed = newAnimationSpeed;

			lastCountdownAmount = countdownAmount;
		}

		// use elapsed time (not raw time) here since it means we're independent on the game's time scale(which would play faster/slower)
		state.normalizedTime = Mathf.Clamp01(timeElapsed * state.speed / state.length);
		
		foreach (Transform child in this.transform)
		{
			child.gameObject.SetActive(true);
		}

		// Sample applies the pose at the new normalized time straight away, so there is no frame
		// showing the old position before Play takes over.
		animationComponent[AnimationName].enabled = true;
		animationComponent.Sample();
		animationComponent.Play(AnimationName);
	}

	public bool isPlaying()
	{
		return animationComponent.IsPlaying(AnimationName);
	}

	public void StopCountdown()
	{
		if(animationComponent != null)
		{
			animationComponent.Stop();
		}

		foreach (Transform child in this.transform)
		{
			child.gameObject.SetActive(false);
		}
	}
}
}
