using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Utility;

// Base class of all in-game popups
// Derive from this class to create a new popup
namespace Wellezo.Casino.Unity.UI.Popups
{
  /// <summary>
  /// Base for all popups. Start enqueues the popup with PopupManager, OnLoaded adds the background
  /// collider and depth and asks for the next display, Display activates the children, and Dismiss
  /// raises events and then destroys the object.
  /// </summary>
  public abstract class Popup : Behavior, IEventListener
  {
    public enum StorePreference
    {
      Discard = 0,
      Store,
    }

    public enum PopupDismissType
    {
      BlockScreen = 0,
      DismissOnScreenClick,
      NonBlocking,
    }

    public enum PopupDismissAction
    {
      DismissImmediately = 0,
      PlayAnimationBeforeDismiss
    }

    public enum WaitBehavior
    {
      Wait,
      Immediate,
    }

    public enum TransitionBehavior
    {
      KeepDisplaying,     // If the popup was being displayed, it is still displayed on the tables it transitions to.
      UseStorePreference, // Preference is used for transitioning.
    }

    public delegate void ButtonClicked();

    // Strongly typed delegate to capture when
    public delegate void DisplayedEventHandler(Popup sender, PopupDisplayedEventArgs e);

    // Gets fired when a popup has been dismissed
    public delegate void DismissedEventHandler(Popup sender, PopupDismissedEventArgs e);

    // Subscribe to this delegate to find out when the popup is displayed
    public event DisplayedEventHandler displayed;

    // Subscribe to this delegate to find out when the popup is dismissed
    public event DismissedEventHandler dismissed;

    /// <summary>
    /// The depth to assign this dialog box to (defaults to 1000).  It is recommended that
    /// you keep this value for most dialog boxes since popups vary considerably in how the
    /// appear.
    /// </summary>
    public int depth = DefaultPopupDepth;

    /// <summary>
    /// Matches the initializer of the depth field.
    /// </summary>
    public const int DefaultPopupDepth = 1000;

    /// <summary>
    /// Used as the depthOffset of the DepthWidget on the screen-blocking collider created in
    /// AddScreenCollider.
    /// </summary>
    public const int InputBlockerDepth = -10;

    /// <summary>
    /// Default buttonClicked of a PopupDismissedEventArgs built without arguments, so EmptyInstance
    /// reports -1.
    /// </summary>
    public const int CancelButtonClicked = -1;

    public const int DefaultDismissType = -2;

    public const string ChannelName = "Popups";

    /// <summary>
    /// UIButtonMessage calls this by name through Unity messaging, so it must match the
    /// DismissOnScreenClick method exactly. After a rename, a screen tap does nothing and raises no
    /// compile error.
    /// </summary>
    public const string DismissOnScreenClickMethodName = "DismissOnScreenClick";

    /// <summary>
    /// Scales the blocker past the visible area on both axes. For orthographicSize 1 and aspect
    /// 1.5, the view is 3 x 2 and the collider is 3.3 x 2.2.
    /// </summary>
    private const float ScreenBlockerSizeMultiplier = 1.1f;

    /// <summary>
    /// Reference to the PlayMakerFSM, utilized (if not null) when dismissing the popup and handling the back button
    /// </summary>
    public PlayMakerFSM fsm;

    /// <summary>
    /// The detault name to save Popup Preferences as.
    /// </summary>
    public string popupName;

    // Z-Phylum for tracking purposes, must be set prior to creating this popup
    protected string triggerPhylum;

    protected string zclass;

    protected string family;

    protected string milestone;

    ///<summary>
    /// The FSM Events on which this popup should auto dismiss
    /// for example, FSM Event "DismissPopup" will cause popup to dismiss itself when event is Sent out
    /// The PopupController/ServerQueueController can use this tags to detect that a popup is in queue and can be safely dismissed after an action is performed.
    /// </summary>
    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Valid event names can be found in FSMEvents.cs")]
    protected List<string> autoFSMDismissEvents = new List<string>();

    /// <summary>
    /// Animation component to the main popup dialog..
    /// </summary>
    [UnityEngine.SerializeField]
    protected UnityEngine.Animation popupAnimation;

    /// <summary>
    /// Is this popup currently being displayed already?
    /// </summary>
    /// <returns><c>true</c> if this instance popup is currently being displayed; otherwise, <c>false</c>.</returns>
    public bool isDisplaying
    {
      get;
      // Set true only by Display and false only by Disable. Dismissing leaves it unchanged.
      private set;
    }

    /// <summary>
    /// Determines whether this instance popup was already dismissed.
    /// </summary>
    /// <returns><c>true</c> if this instance popup was already dismissed; otherwise, <c>false</c>.</returns>
    public bool wasDismissed
    {
      get;
      // Set only when the dismissed event has at least one subscriber.
      private set;
    }

    // Allows popup designers to define what happens to a stored
    public WaitBehavior waitBehavior;

    // Specifies preference for this popup.
    public StorePreference storePreference;

    // Specifies what happens to this popup when the user transitions from one screen to another.
    public TransitionBehavior transitionBehavior;

    // A reference to the world space gameobject that acts as the background and allows
    // for touch interactions (so as to intercept and prevent events from happening outside of the
    // boundaries set by the background)
    public GameObject backgroundGameObject;

    public string collectionTag;

    // Used by the PopupManager to combine popups into Collections
    // based on common descriptors.
    public string[] descriptorTags;

    public PopupDismissType dismissType;
    public PopupDismissAction dismissAction;

    public UILabel bodyLabel;
    public UILabel titleLabel;

    /// <summary>
    /// Created on the first SetMetadata call.
    /// </summary>
    private Dictionary<string, string> metadata;

    // The name of whatever spawned or created this popup, useful for diagnosing who is spawning this
    protected string popupCreator;

    /// <summary>
    /// Overwrites any earlier value for the same key.
    /// </summary>
    public virtual void SetMetadata(string key, string value)
    {
      if(metadata == null)
      {
        metadata = new Dictionary<string, string>();
      }

      metadata[key] = value;
    }

    public virtual string GetMetadata(string key)
    {
      string valueOfProperty = string.Empty;

      if (metadata == null)
      {
        // No metadata stored yet: returns an empty string.
        return valueOfProperty;
      }

      // TryGetValue sets the out value to null on a miss, so an unknown key returns null once any
      // metadata exists.
      metadata.TryGetValue(key, out valueOfProperty);
      return valueOfProperty;
    }

    // Returns this popups Z-Track phylum
    public virtual string GetZTrackPhylum()
    {
      return triggerPhylum;
    }

    // Sets this popups Z-Track phylum, the phylum should be set when creating the popup
    public virtual void SetZTrackPhylum(string phylum)
    {
      this.triggerPhylum = phylum;
    }

    // Returns the name of whatever spawned or created this popup
    public virtual string GetPopupCreator()
    {
      return popupCreator;
    }

    // Sets the name of whatever is spawning or created this popup,
    // useful for debugging purposes.
    public virtual void SetPopupCreator( string creator )
    {
      popupCreator = creator;
    }

    /// <summary>
    /// Setup various variables required by the popup (some calls are invalid until Start is called)
    /// </summary>
    public virtual void Start()
    {
      // Adds one PopupView each time Start runs.
      gameObject.AddComponent<PopupView>();
      // Stops the popup background from getting destroyed when we switch between screens
      if (transitionBehavior == TransitionBehavior.KeepDisplaying || (transitionBehavior == TransitionBehavior.UseStorePreference && storePreference == StorePreference.Store))
      {
        // Keeps the popup across scene loads when it must survive screen transitions.
        DontDestroyOnLoad(gameObject);
      }

      // We use this to defer display of the object until the background has
      // actually been loaded. This has to happen elsewhere because the root
      // popup does not manage the background - the subclasses do.
      bool isBackgroundLoaded = false;
      // isBackgroundLoaded ends up true when display has to wait for PrefabCreated. In that case
      // OnLoaded runs from OnBackgroundLoaded instead of below.
      if (backgroundGameObject == null)
      {
        PrefabLoaderDependency dependency = gameObject.GetComponent<PrefabLoaderDependency>();
        if(dependency != null)
        {
          isBackgroundLoaded = true;
          dependency.PrefabCreated += OnBackgroundLoaded;
        }
        else
        {
          // Start still continues: the popup is enqueued and OnLoaded runs without a background.
          Log.instance.Error("No Background defined and no prefab loaded on the root object. Unable to recognize there is a background object for {0}", gameObject.name);
          AssertTrue(false, "prefab loader dependency was null", "popup");
        }
      }

      // Enqueue the popup for display
      PopupManager.instance.EnqueuePopup(this);

      // Runs after enqueueing so that DisplayNextPopup inside OnLoaded can find this popup in the
      // queue.
      if (!isBackgroundLoaded)
      {
        OnLoaded();
      }

      if( autoFSMDismissEvents.Count > 0 )
      {
        //Setup various events if the popup is designed to get dismissed on an FSM event
        if (BehaviorSingleton<ScreenManager>.instance.AtTableScreen())
        {
          SetupAutoDismissEventListeners();
        }
      }
    }

    public virtual void OnDestroy()
    {
      // Cancel all invokes that were used to, for example, dismiss the popup.
      CasinoUtility.CancelInvokeByRequester(this);

      // Remove the call to handle when the assets are loaded
      PrefabLoaderDependency currentDependency = gameObject.GetComponent<PrefabLoaderDependency>();
      if (currentDependency != null)
      {
        currentDependency.PrefabCreated -= OnBackgroundLoaded;
      }

      // Unsubscribes whenever events are listed, even if the popup was never subscribed.
      if ( autoFSMDismissEvents.Count > 0 )
      {
        RemoveAutoDismissEventListeners();
      }
    }
    /// <summary>
    /// Base popups never block; subclasses override this.
    /// </summary>
    public virtual bool IsBlocking()
    {
      return false;
    }

    // Notify playmaker that the popup is displayed, must be setup as a GlobalTransition
    // in order to get this event
    protected virtual void NotifyDisplay()
    {
      PlayMakerFSM.BroadcastEvent ("PopupDisplayed");
    }

    protected virtual void NotifyDismiss()
    {
      PlayMakerFSM.BroadcastEvent ("PopupDismissed");
    }

    /// <summary>
    /// Displays the main popup dialog
    /// </summary>
    public void Display()
    {
      // Set before OnDisplayed and the displayed event so that handlers see the popup as showing.
      isDisplaying = true;
      // Enables all GameObjects... so even if they were initially disabled (no effect) they will be enabled
      Transform parentTransform = transform;
      int numberOfChildren = parentTransform.childCount;

      // Only direct children are activated; deeper objects keep their own active state.
      for (int curIndex = 0; curIndex < numberOfChildren; ++curIndex)
      {
        // Now we have a GOM
        parentTransform.GetChild(curIndex).gameObject.SetActive(true);
      }

      // Fire this event so we can let our subclasses do any work they want to be done
      PopupDisplayedEventArgs display = OnDisplayed();

      // Subscribers receive the args returned by the subclass's OnDisplayed.
      if (displayed != null)
        displayed(this, display);

      // Add a screen collider to block input outside the popup
      if(dismissType != PopupDismissType.NonBlocking)
      {
        // A new collider child is created on every Display call.
        AddScreenCollider();
      }

      // The loading entry is cleared here once shown. DismissWithAction clears it only for popups
      // that were never displayed.
      PopupFactory.instance.RemoveLoadingPopup ( popupName );     
      NotifyDisplay();
    }

    public virtual void BackButtonPressed()
    {
      Dismiss();
    }

    /// <summary>
    /// Called when the dismiss invoke gets run (so the popup dismisses itself)
    /// </summary>
    public virtual void DismissOnTimer()
    {
      Dismiss();
    }

    /// <summary>
    /// Popup dismisses itself on screen clicked
    /// </summary>
    public virtual void DismissOnScreenClick()
    {
      Dismiss();
    }

    /// <summary>
    /// Dismiss this popup
    /// </summary>
    public virtual void Dismiss()
    {
      Log.instance.Channel(ChannelName, "Popup.Dismiss called");
      // Uses the dismissAction configured on the popup.
      DismissWithAction(dismissAction);
    }

    /// <summary>
    /// Dismisses the popup with an action, if the action is PlayAnimationBeforeDismiss, it uses the animation to dismiss it at the end of animation time
    /// In case of FSM it sends an event "StartDismissAnimation" and it is upto the PlayMaker script to send out a FSMEvent when the animation is done and finished
    /// In case of just above and if you have the animation clip, you can use the controller to know when the animation starts and ends
    /// In either case, you can set the animation to call a certain function (example: OnFsmDismissComplete on the game object as an event and it'll get called. 
    /// There aren't punishements involved if a function is not there. So be careful on what you name this function or you'll have to keep note of this
    /// </summary>
    /// <param name="dismissAction">Animation action.</param>
    public void DismissWithAction(PopupDismissAction dismissAction)
    {
      // OnDismissed and the dismissed event run before any animation or destruction, so listeners
      // still see a live popup.
      PopupDismissedEventArgs e = OnDismissed();

      if (dismissed != null)
      {
        Log.instance.Channel(ChannelName, "Popup.DismissWithAction firing dismissed event");
        dismissed(this, e);
        wasDismissed = true;
      }

      // Destroy takes effect at the end of the frame, so the lines below still run on this object.
      if(dismissAction == PopupDismissAction.PlayAnimationBeforeDismiss)
      {
        //Calls fsm event to start dismiss and a function that gets called when animation is done.
        DismissAfterAnimation();
      }
      else
      {
        //Destroy it immediately
        DismissImmediately();
      }


      // Popups that were displayed already had their loading entry removed in Display.
      if ( !isDisplaying )
      {
        PopupFactory.instance.RemoveLoadingPopup ( popupName );
      }

      NotifyDismiss();
    }


    /// <summary>
    /// If there is a script intercepting the event, it must notify the Popup when its done with the animation using this function as the caller - otherwise Wontfix
    /// </summary>
    public void OnFsmDismissComplete()
    {
      // Destroys the popup only. No OnDismissed, dismissed event or PopupDismissed broadcast.
      DismissImmediately();
    }

    /// <summary>
    /// If there is a script intercepting the event, it must notify the Popup when its done with the animation using this function as the caller - otherwise Wontfix
    /// notifies all the other listeners that the popup finally dismissed.
    /// </summary>
    public void OnFsmDismissCompleteNotifyListeners()
    {
     // Repeats the full dismissal: OnDismissed, the dismissed event and the PopupDismissed
     // broadcast run again, then the object is destroyed.
     DismissWithAction(PopupDismissAction.DismissImmediately);
    }
        
    /// <summary>
    /// Dismisses this popup (destroying) immediately
    /// </summary>
    private void DismissImmediately()
    {
      // Destroy the parent object, which is the popup itself
      if(gameObject != null)
      {
        // Unity's overloaded null check is also true for an already destroyed object.
        Destroy(gameObject);
      }
    }

    /// <summary>
    /// DismissWithAction calls this without a name, so only the FSM branch or immediate destruction
    /// applies there. After the FSM branch, the popup stays until the FSM calls
    /// OnFsmDismissComplete or OnFsmDismissCompleteNotifyListeners.
    /// </summary>
    protected virtual void DismissAfterAnimation(string animationName = null)
    {
      // Checks for a valid animation component and a clip name and animates it
      if( !string.IsNullOrEmpty( animationName ) && popupAnimation != null )
      {
        //If by chance the animation component is not null, but its assigned to the right clip - for mistakes
        if (popupAnimation == null)
        {
          Log.instance.Warning("Popup doesnt have an animation component reference. Please add an animation component and set its reference via your popup. Dismiss animation={0} won't be played", animationName);
          DismissImmediately();
          return;
        }

        // The coroutine does not start the clip; it only waits for the named state to stop or
        // reach its length, then destroys.
        StartCoroutine(WaitForAnimation(popupAnimation[animationName], (anim) => DismissAnimationFinished(anim)));
      }
      // Checks for and uses the valid attached FSM to animate itself
      else if (fsm != null)
      {
        //This fsm script needs to send event to call the popup to finish the remaining dismiss actions
        fsm.SendEvent("StartDismissAnimation");
      }
      else
      {
        Log.instance.Warning("No fsm or animation component found to start Dimiss Animation={0}. Dimissing it immediately", animationName);
        DismissImmediately();
      }
    }

    private void DismissAnimationFinished(AnimationState anim)
    {
      DismissImmediately();
    }

    // Handler for Auto Dismissing the Popup based on GameEvents.
    public void OnGameEvent(string name, CheckableDictionary data)
    {
      // Null or empty event names are ignored.
      if (string.IsNullOrEmpty(name))
      {
        return;
      }

      // Exact, case-sensitive match against the configured names.
      if (autoFSMDismissEvents.Contains(name))
      {
        OnAutoDismiss();
      }
    }
    
    protected virtual void OnAutoDismiss()
    {
       Dismiss();
    }

    private void RemoveAutoDismissEventListeners()
    {
      // If the cached feature or its state machine is null, nothing is unsubscribed.
      Wellezo.Poker.Table.PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<Wellezo.Poker.Table.PokerTableFeature>("PokerTableFeature");
            
      if (tableFeature != null && tableFeature.tableStateMachine != null )
      {
        tableFeature.tableStateMachine.UnsubscribeFromAllEvents(this);
      }
    }
        
    /// <summary>
    /// Callback for the Request in SetupAutoDismissEventListeners. Subscription happens only when
    /// the feature arrives, which may be after Start.
    /// </summary>
    private void PokerTableFeatureLoaded(Wellezo.Poker.Table.PokerTableFeature tableFeature)
    {
      if (tableFeature.tableStateMachine == null)
      {
        Log.instance.Error("BaseMessagingPopup encountered invalid table feature instance, could not subscribe to game events");
        return;
      }

      tableFeature.tableStateMachine.SubscribeToAllEvents(this);
    }

    protected void SetupAutoDismissEventListeners()
    {
      // Get the Table Feature and attach ourselves to recieve all Events from the Poker State Machine
      CasinoApp.instance.features.Request<Wellezo.Poker.Table.PokerTableFeature>(PokerTableFeatureLoaded, false);
    }

    /// <summary>
    /// A null state runs the callback at once. Otherwise the check runs once per frame until the
    /// state is disabled or time reaches length.
    /// </summary>
    public IEnumerator WaitForAnimation(AnimationState anim, Action<AnimationState> callback)
    {
      if (anim == null)
      {
        Log.instance.Error("Null animation state sent to WaitForAnimation in Popup.cs. Calling the callback.");
        if (callback != null)
        {
          callback(anim);
        }

        yield break;
      }

      while (anim.enabled && anim.time < anim.length)
      {
        yield return null;
      }
            
      if (callback != null)
      {
        callback(anim);
      }
    }

    /// <summary>
    /// Returns false when there is no FSM so the caller can handle the back button itself.
    /// </summary>
    protected bool NotifyPlayMakerBackButtonPressed()
    {
      if (fsm != null)
      {
        fsm.SendEvent("BackButtonPressed");
        return true;
      }

      return false;
    }

    /// <summary>
    /// Discard this instance (if a user opened an "Inbox" popup, invoked discard to simply close the popup) - Opposited of "Dismiss"
    /// </summary>
    public void Discard()
    {
      Log.instance.Channel(ChannelName, "Popup.Discard called, isDisplaying={0}", isDisplaying);

      // A shown popup goes through the full Dismiss path. An undisplayed one is destroyed without
      // OnDismissed or the dismissed event.
      if (isDisplaying)
      {
        Dismiss();
      }
      else
      {
        if(PopupFactory.instance != null)
        {
          PopupFactory.instance.RemoveLoadingPopup ( popupName );
        }

        if(gameObject != null)
        {
          Destroy(gameObject);
        }
      }
    }

    /// <summary>
    /// Deactivate any objects (all children of root object) but do not destroy, so it can be reactivated when needed.
    /// </summary>
    public void Disable()
    {
      // Hides only the direct children; the root stays active and the popup is not destroyed.
      isDisplaying = false;
      Transform parentTransform = transform;
      int numberOfChildren = parentTransform.childCount;

      for (int curIndex = 0; curIndex < numberOfChildren; ++curIndex)
      {
        // Now we have a GOM
        parentTransform.GetChild(curIndex).gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Called when the background asset has been created and is now
    /// ready to be used. All assets loaded must be attached to the
    /// Background object (called "Background" in SpawnInShell.prefab).
    /// </summary>
    /// <param name="background">Background.</param>
    public void OnBackgroundLoaded(GameObject background)
    {
      if (background == null)
      {
        // A null background is ignored, and OnLoaded is not called from here.
        return;
      }

      if (!isDisplaying)
      {
        // Stays hidden until the popup is displayed.
        background.SetActive(false);
      }

      UITexture tempTexture = background.GetComponent<UITexture>();
      UISprite tempSprite = background.GetComponent<UISprite>();

      // A background without UITexture or UISprite is not adopted, and OnLoaded is not called from
      // here.
      if((tempTexture != null) || (tempSprite != null))
      {
        // Set the appropriate field
        backgroundGameObject = background;

        // We have a Background at this point, so call OnLoaded
        OnLoaded();
      }
    }

    private void AddScreenCollider()
    {
      // We want to have a full screen collider to prevent
      // anything from happening except for within the bounds of
      // our popup

      // The collider is going to be based on the size of the main camera (which will
      // be 1)

      GameObject screenCollider = new GameObject();
      screenCollider.name = "Screen Collider";
      screenCollider.layer = this.gameObject.layer;
      DepthWidget depth = screenCollider.AddComponent<DepthWidget>();
      depth.depthOffset = InputBlockerDepth;
      Transform screenColliderTransform = screenCollider.transform;

      // Orthographic camera: the visible height is 2 * orthographicSize and the width is that
      // times the aspect.
      float width = UICamera.mainCamera.orthographicSize * UICamera.mainCamera.aspect * 2.0f;
      float height = UICamera.mainCamera.orthographicSize * 2.0f;

      BoxCollider boxCollider = screenCollider.AddComponent<BoxCollider>();
      screenColliderTransform.localScale = new Vector3(width * ScreenBlockerSizeMultiplier, height * ScreenBlockerSizeMultiplier, 1);

      if(dismissType == PopupDismissType.DismissOnScreenClick)
      {
        UIButtonMessage msg = screenCollider.AddComponent<UIButtonMessage>();
        msg.trigger = UIButtonMessage.Trigger.OnClick;
        msg.target = this.gameObject;
        msg.functionName = DismissOnScreenClickMethodName;
      }
      
      // Unity keeps world scale when reparenting, so localScale is adjusted to preserve the size
      // set above.
      screenColliderTransform.parent = this.transform;

      // We want to make this collider close to the popup so depth works in our
      // favor, so easiest way is to snag the size (or worst case default to
      // popup depth) and push the collider there
      Vector3 depthPosition = new Vector3(0.0f, 0.0f, this.transform.position.z + boxCollider.size.z);
      screenColliderTransform.position = depthPosition;

      // Essentially need to take the popup depth position, factor in
      // the depth of the popup itself and we should be good and can enforce
      // that the depth for the collider is always the same as the popup
      LockedPosition lockedPosition = screenCollider.AddComponent<LockedPosition>();
      // LockedPosition holds this world position even if the parent moves.
      lockedPosition.desiredPositionWorld = depthPosition;

    }

    private void AddBackgroundCollider()
    {
      if(backgroundGameObject == null)
      {
        Log.instance.Error("Cannot find Background child, please name your background to be Background and place it immmediately below the parent object OR set its value in the script.");
        AssertTrue(false, "this.backgroundGameObject was null", "popup");
        return;
      }

      BoxCollider bgCollider = backgroundGameObject.GetComponent<BoxCollider>();

      // An existing collider is left as it is, whatever its size.
      if(bgCollider != null)
      {
        // If we already have a valid collider, don't do anything since
        // this is already setup correctly.
        Log.instance.Channel(ChannelName, "Popup '{0}' already has a box collider! Will not add another.", this.popupName);
        return;
      }

      // Pull out width and height from background graphic, and size my box collider to that
      UITexture tempTexture = backgroundGameObject.GetComponent<UITexture>();
      UISprite tempSprite = backgroundGameObject.GetComponent<UISprite>();

      if((tempTexture == null) && (tempSprite == null))
      {
        Log.instance.Error("Cannot find background image in Background, add UISpirite/Texture to your background.");
        return;
      }

      // There's at least one non-null here. Great!
      Vector3 size = (tempTexture == null) ? tempSprite.localSize : tempTexture.localSize;
      {

        // NGUI collider for overlay
        bgCollider = backgroundGameObject.AddComponent<BoxCollider>();
        bgCollider.size = size;
      }
    }

    protected void UpdateDepth(GameObject toUpdate, int baseDepth)
    {
      // Set invalid ptr errors
      if (toUpdate == null)
      {
        Log.instance.Error("Popup.UpdateDepth: invalid game object!");
        return;
      }

      // Includes inactive children, so hidden parts get the same offset.
      UIPanel[] allPanels = toUpdate.GetComponentsInChildren<UIPanel>(true);

      // Update the depth of all panels first since NGUI seems to use the given depth and add more to it
      foreach (UIPanel currentPanel in allPanels)
      {
        // Additive: every call shifts depths by baseDepth again. For example, a panel at 2 with
        // baseDepth 1000 becomes 1002.
        currentPanel.depth += baseDepth;
      }

      // Next update the depth of all widgets since widgets can arguably be in
      // any point of the hierarchy; increase the widgets' depth by baseDepth
      UIWidget[] allWidgets = toUpdate.GetComponentsInChildren<UIWidget>(true);

      foreach (UIWidget currentWidget in allWidgets)
      {
        currentWidget.depth += baseDepth;
      }
    }

    protected abstract PopupDisplayedEventArgs OnDisplayed();

    protected abstract PopupDismissedEventArgs OnDismissed();

    private void OnLoaded()
    {
      PrefabLoaderDependency dependency = gameObject.GetComponent<PrefabLoaderDependency>();
      if (dependency != null)
      {
        // Unsubscribes so that a later PrefabCreated cannot run OnLoaded a second time.
        dependency.PrefabCreated -= OnBackgroundLoaded;
      }

      // Add the background collider
      AddBackgroundCollider();

      // A depth of 0 leaves NGUI depths unchanged.
      if (depth != 0)
      {
        UpdateDepth(gameObject, depth);
      }

      // Display the next popup (which will be this one, unless we dictated otherwise with popup priorities)
      PopupManager.instance.DisplayNextPopup();
    }
  }
}
