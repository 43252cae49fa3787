/*
 * Plays a show or hide clip on the sibling Animation component. It raises the started event at
 * once and the ended event from Update once the clip stops playing. currentAnimation records which
 * clip this controller started, so Update ignores any clip assigned elsewhere.
 */
using UnityEngine;
using Wellezo.Casino.Unity;

public class PopupAnimationController : Behavior {

  public delegate void PopupAnimationEvent();

  public event PopupAnimationEvent ShowAnimationStartedHandler;

  public event PopupAnimationEvent HideAnimationStartedHandler;

  public event PopupAnimationEvent ShowAnimationEndedHandler;

  public event PopupAnimationEvent HideAnimationEndedHandler;

  public AnimationClip popupShow;

  public AnimationClip popupHide;

  public float playbackSpeedMultiplier = 1.0f;

  private Animation animationComponent;

  private AnimationClip currentAnimation;

  public void Awake()
  {
    animationComponent = GetComponent<Animation>();
    Behavior.AssertTrue (animationComponent != null, "PopupAnimationController requires that the component has an Animation Component");
  }

  public void Show()
  {

    animationComponent.clip = popupShow;
    currentAnimation = animationComponent.clip;
    // The speed is set on the clip's AnimationState, so a multiplier of 2 plays the clip in half
    // its length.
    animationComponent[animationComponent.clip.name].speed = playbackSpeedMultiplier;
    animationComponent.Play();

    if(ShowAnimationStartedHandler != null)
    {
      ShowAnimationStartedHandler();
    }
  }

  public void Hide()
  {
    animationComponent.clip = popupHide;
    currentAnimation = animationComponent.clip;
    animationComponent[animationComponent.clip.name].speed = playbackSpeedMultiplier;
    animationComponent.Play();
    
    if(HideAnimationStartedHandler != null)
    {
      HideAnimationStartedHandler();
    }
  }

  void Update()
  {
    
    if(null == animationComponent || null == animationComponent.clip)
    {
      return;
    }
    
    // Nothing is raised while the clip still plays or if another clip replaced it after Show or
    // Hide.
    if ((animationComponent.clip != currentAnimation) || animationComponent.isPlaying)
    {
      return;
    }
    
    if(animationComponent.clip == popupShow)
    {
      if(ShowAnimationEndedHandler != null)
      {
        ShowAnimationEndedHandler();
      }
    }
    else if(animationComponent.clip == popupHide)
    {
      if(HideAnimationEndedHandler != null)
      {
        HideAnimationEndedHandler();
      }
    }
    
    // Clearing the clip makes the first early return fire on later frames, so each ended event is
    // raised once per Show or Hide.
    animationComponent.clip = null;
  }
}
