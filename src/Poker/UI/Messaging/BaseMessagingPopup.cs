/*
 * Builds a server-driven popup from a dictionary. InitializeFromData checks the id and the
 * "values" sub-dictionary, fills prefab labels, textures and buttons from keys in those values,
 * then hands off to the subclass through OnInitializeFinished. Objects are wired in one of two
 * ways: by prefix, where a JsonToGameObjectMapping prefix plus a suffix names each key, or by
 * explicit keys on the serialized label, texture and button arrays. A released button runs its
 * stored action and normally dismisses the popup. Optional callbacks report displayed, accepted or
 * canceled, and local storage counts exit presses per popup id.
 */
namespace Wellezo.Poker.UI.Messaging
{
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Messaging;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Message;

using Random = UnityEngine.Random;

/// <summary>
/// Subclasses supply OnInitializeFinished, which is called after all UI setup, and OnDismissAction,
/// which runs for buttons whose action is "dismiss".
/// </summary>
public abstract class BaseMessagingPopup : Popup, IDelayDisplayRegistration, IMessageInitializable
{
    /// <summary>
    /// Key in the top-level data that holds the popup id; a missing id reads as PopupIdNotAvailable
    /// and fails initialization.
    /// </summary>
    public const string PopupIdKey = "id";

    // Used to indicate if the id is missing.
    public const int PopupIdNotAvailable = -1;

    /// <summary>
    /// Key of the nested dictionary from which every text, color, image, action and destination
    /// value is read.
    /// </summary>
    public const string DataDictionaryKey = "values";

    // Definition to keep track of how many times someone can ignore a popup before it turns itself off.
    public const string DismissStreakBeforeDisabling = "turnOffCount";

    // Definition to keep track of how many versions a popup will be available before it turns off
    public const string DismissStreakBeforeVersionDisabling = "turnOffVersionCount";

    /// <summary>
    /// Top-level boolean; when it is false or missing, the prefab's exit button is destroyed.
    /// </summary>
    public const string ShouldCreateExitButton = "hasXOut";

    public const string ShouldCallBackOnDestination = "callbackOnDestination";

    /// <summary>
    /// Top-level comma-separated list matched exactly against the three private trigger constants,
    /// so "accepted, displayed" yields " displayed", which does not match.
    /// </summary>
    public const string CallbackTriggersKey = "callbackTriggers";

    /// <summary>
    /// A mapping prefix plus these suffixes forms the value keys; prefix "ok" reads "okTxt",
    /// "okTxtCol", "okImg", "okAct" and "okDest".
    /// </summary>
    public const string TextColorSuffix = "TxtCol";

    public const string TextSuffix = "Txt";

    public const string ImageSuffix = "Img";

    public const string ActionSuffix = "Act";

    public const string DestinationSuffix = "Dest";

    /// <summary>
    /// Actions are compared case-sensitively in ExecuteButtonAction; any other action string still
    /// counts as a press but runs no action.
    /// </summary>
    public const string DismissAction = "dismiss";

    public const string GoToDestinationAction = "goToDestination";

    // Callback trigger keywords
    private const string CallbackTriggerCanceled = "canceled";
    private const string CallbackTriggerAccepted = "accepted";
    private const string CallbackTriggerDisplayed = "displayed";

    /// <summary>
    /// When true, releasing any button that has a stored action dismisses the popup after that
    /// action runs.
    /// </summary>
    [SerializeField]
    private bool dismissOnButtonPressed = true;

    /// <summary>
    /// SetupExitButton either destroys this object or activates it and subscribes
    /// OnExitButtonPressed; OnDestroy unsubscribes it.
    /// </summary>
    public GameObject exitButton;

    /// <summary>
    /// Each entry is processed in SetupUIFromPopupValues; an entry that has neither text nor image
    /// goes to OnJSONObjectNoVisual.
    /// </summary>
    public JsonToGameObjectMapping[] jsonControlledObjects;

    [SerializeField]
    private MessagingLabel[] messagingLabels;

    [SerializeField]
    private MessagingTexture[] messagingTextures;

    [SerializeField]
    private MessagingButton[] messagingButtons;

    /// <summary>
    /// The full top-level initialization data; popupValues is its "values" sub-dictionary.
    /// </summary>
    protected CheckableDictionary popupData;

    protected CheckableDictionary popupValues;

    // the ID of the displayed popup, used for callbacks.
    private int displayPopupId;

    // the ID of the Trigger 
    private int triggerId;

    /// <summary>
    /// Read from the data and used for the local-storage streak key; this is separate from
    /// displayPopupId, which comes through SetPopupId and is sent with callbacks.
    /// </summary>
    protected int popupId;

    /// <summary>
    /// True only when an exit button is used and either turn-off count is positive; it gates both
    /// counting exit presses and resetting the count on action presses.
    /// </summary>
    private bool shouldTrackIfExitPressed;

    /// <summary>
    /// Keyed by texture name; mappings that share an image name share its one load.
    /// </summary>
    private Dictionary<string, List<GameObject>> requestedImages;
    
    /// <summary>
    /// Filled by both button setup paths; registering the same GameObject twice makes
    /// Dictionary.Add throw.
    /// </summary>
    private Dictionary<GameObject, ButtonAction> buttonActionInformation;
    
    /// <summary>
    /// Stays null if initialization stops before it is built, so the Register methods check for
    /// null.
    /// </summary>
    private HashSet<string> callbackTriggers;

    /// <summary>
    /// The null checks cover a popup destroyed before InitializeFromData created its dictionaries
    /// or wired its buttons.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();

        if (this.exitButton != null)
        {
            UIEventListener.Get(this.exitButton).onPress -= OnExitButtonPressed;
        }

        if (this.buttonActionInformation != null)
        {
            foreach (GameObject go in this.buttonActionInformation.Keys)
            {
                // Unity's overloaded equality treats destroyed objects as null, so
                // already-destroyed buttons are skipped.
                if (go != null)
                {
                    UIEventListener.Get(go).onPress -= OnButtonPressed;
                }
            }
        }

        // Dropping this popup's asset request handlers keeps late load callbacks from reaching a
        // destroyed popup.
        if (BehaviorSingleton<AssetManager>.IsInstanceValid())
        {
            BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(this);
        }
    }

    /// <summary>
    /// At the first failure (empty data, missing id, empty values, or a required exit button that
    /// is absent) it calls OnInitializeFailed, which dismisses by default, and returns false. On
    /// success the subclass receives the same full data.
    /// </summary>
    public virtual bool InitializeFromData(CheckableDictionary data)
    {
        if (data == null || data.Count == 0)
        {
            Log.instance.Error("BaseMessagingPopup.InitializeFromData: Trying to instantiate a Messaging Popup without any data");
            this.OnInitializeFailed();
            return false;
        }

        this.popupData = data;
        this.popupId = this.popupData.GetInt(PopupIdKey, PopupIdNotAvailable);
        if (this.popupId == PopupIdNotAvailable)
        {
            Log.instance.Error("BaseMessagingPopup.InitializeFromData: fail to get popup id");
            this.OnInitializeFailed();
            return false;
        }

        this.popupValues = this.popupData.GetDictionaryCheckable<JSONDictionary>(DataDictionaryKey);
        if (this.popupValues == null || this.popupValues.Count == 0)
        {
            Log.instance.Error("BaseMessagingPopup.InitializeFromData: fail to get popup data from JSON blob");
            this.OnInitializeFailed();
            return false;
        }

        // Create dictionaries
        this.requestedImages = new Dictionary<string, List<GameObject>>();
        this.buttonActionInformation = new Dictionary<GameObject, ButtonAction>();

        // Setup Callback IDs on display.
        var triggers = popupData.GetString(CallbackTriggersKey, string.Empty);
        // A missing key gives an empty string, and splitting that yields one empty entry, so the
        // set then matches no trigger; entries are not trimmed.
        var triggersArr = triggers.Split(',');
        this.callbackTriggers = new HashSet<string>(triggersArr);

        if (!this.SetupExitButton())
        {
            Log.instance.Error("BaseMessagingPopup.InitializeFromData: fail to set up exit button.");
            this.OnInitializeFailed();
            return false;
        }

        // This runs only after the exit button succeeds, so a failed exit setup leaves every
        // label, texture and button untouched.
        SetupUIFromPopupValues();

        OnInitializeFinished(data);

        return true;
    }

    /// <summary>
    /// Prefix mappings are handled first, then the explicit label, texture and button arrays; both
    /// paths add to buttonActionInformation.
    /// </summary>
    protected void SetupUIFromPopupValues()
    {
        // Setup Json Controlled Objects
        foreach (JsonToGameObjectMapping jsonControlledObject in this.jsonControlledObjects)
        {
            this.SetupJsonObject(jsonControlledObject);
        }

        // Setup Messaging Labels
        SetupMessagingLabels();

        // Setup messaging Textures
        SetupMessagingTextures();

        // Setup messaging Buttons
        SetupMessagingButtons();
    }

    private void SetupMessagingLabels()
    {
        foreach (MessagingLabel label in messagingLabels)
        {
            // A missing key sets the label to an empty string; doNotLocalize shows the raw value
            // instead of passing it through ZLocalize.
            var value = popupValues.GetString(label.key, string.Empty);
            label.target.text = label.doNotLocalize ? value : value.ZLocalize();
        }
    }

    private void SetupMessagingTextures()
    {
        foreach (MessagingTexture texture in messagingTextures)
        {
            LoadImage(texture);
        }
    }

    /// <summary>
    /// Unlike the prefix path, each entry starts its own load, and the result is applied only if it
    /// is a Texture2D; an empty name leaves the current texture.
    /// </summary>
    private void LoadImage(MessagingTexture texture)
    {
        string textureName = popupValues.GetString(texture.key, string.Empty);

        if (string.IsNullOrEmpty(textureName))
        {
            return;
        }

        BehaviorSingleton<AssetManager>.instance.LoadExternalAsset<Texture2D>(this, textureName,
            (assetPath, asset) =>
                {
                    Texture2D tempTexture = asset as Texture2D;
                    if (tempTexture != null)
                    {
                        texture.target.mainTexture = tempTexture;
                    }
                },
            "Default");
    }

    /// <summary>
    /// Entries with an empty action are not registered, so pressing them does nothing here; a
    /// missing destination is stored as an empty string.
    /// </summary>
    private void SetupMessagingButtons()
    {
        foreach (var button in messagingButtons)
        {
            string action = popupValues.GetString(button.actionKey, string.Empty);

            if (string.IsNullOrEmpty(action))
            {
                continue;
            }

            ButtonAction buttonAction = new ButtonAction();
            buttonAction.action = action;
            buttonAction.destination = popupValues.GetString(button.destinationKey, string.Empty);
            this.buttonActionInformation.Add(button.target.gameObject, buttonAction);
            UIEventListener.Get(button.target.gameObject).onPress += OnButtonPressed;
        }
    }

    protected abstract void OnInitializeFinished(CheckableDictionary data);

    /// <summary>
    /// Overrides decide what a popup that failed initialization does instead of dismissing.
    /// </summary>
    protected virtual void OnInitializeFailed()
    {
        Dismiss();
    }

    protected override PopupDismissedEventArgs OnDismissed()
    {
        return PopupDismissedEventArgs.EmptyInstance;
    }

    /// <summary>
    /// Sends the displayed callback each time display is reported, if "displayed" is among the
    /// triggers.
    /// </summary>
    protected override PopupDisplayedEventArgs OnDisplayed()
    {
        this.RegisterPopupOnDisplay();
        return PopupDisplayedEventArgs.EmptyInstance;
    }
    
    /// <summary>
    /// Returns false only when the data asks for an exit button and the prefab has none. With
    /// turnOffCount 3 and turnOffVersionCount 0 tracking turns on; with both 0 or missing it stays
    /// off.
    /// </summary>
    private bool SetupExitButton()
    {
        bool shouldCreateExitButton = this.popupData.GetBool(BaseMessagingPopup.ShouldCreateExitButton, false);
        if (!shouldCreateExitButton)
        {
            if (this.exitButton != null)
            {
                UnityEngine.Object.Destroy(this.exitButton);
            }
            return true;
        }

        if (this.exitButton == null)
        {
            Log.instance.Error("BaseMessagingPopup.SetupExitButton: server JSON data is expecting an exit button. Nothing found on prefab.");
            return false;
        }

        this.exitButton.SetActive(true);

        int stillViewableCount = this.popupData.GetInt(BaseMessagingPopup.DismissStreakBeforeDisabling, 0);
        int versionsStillViewableCount = this.popupData.GetInt(BaseMessagingPopup.DismissStreakBeforeVersionDisabling, 0);
        this.shouldTrackIfExitPressed = stillViewableCount > 0 || versionsStillViewableCount > 0;
        UIEventListener.Get(this.exitButton).onPress += this.OnExitButtonPressed;
        return true;
    }
    
    private void SetupJsonObject(JsonToGameObjectMapping value)
    {
        // The |= operator runs both label and texture setup even after one succeeds; the button
        // result is ignored, so a target with only an action is treated as having no visual.
        bool setup = false;
        
        setup |= this.SetupLabelObject(value);
        setup |= this.SetupTextureObject(value);
        this.SetupButtonObject(value);
        
        // Nothing visual was set up for the target
        if (!setup)
        {
            this.OnJSONObjectNoVisual(value);
        }
    }

    /// <summary>
    /// Returns true whenever text is present, even without a UILabel, so the target is not
    /// destroyed; a color value is applied through ToColor.
    /// </summary>
    private bool SetupLabelObject(JsonToGameObjectMapping value)
    {
        string labelKey = string.Format("{0}{1}", value.prefix, BaseMessagingPopup.TextSuffix);
        string text = this.popupValues.GetString(labelKey, string.Empty);
        
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }
        
        UILabel label = value.target.GetComponentInChildren<UILabel>();
        if (label == null)
        {
            Log.instance.Error("BaseMessagingPopup.SetupJsonObject: JSON blob requires UILabel component on gameObject={0}", value.target.name);
            return true;
        }

        label.text = text.ZLocalize();

        string color = this.popupValues.GetString(value.prefix + BaseMessagingPopup.TextColorSuffix, string.Empty);
        if (!string.IsNullOrEmpty(color))
        {
            label.color = color.ToColor();
        }

        return true;
    }

    /// <summary>
    /// Returns true whenever an image name is present; a target without a UITexture is only logged
    /// and gets no load.
    /// </summary>
    private bool SetupTextureObject(JsonToGameObjectMapping value)
    {
        string textureKey = string.Format("{0}{1}", value.prefix, BaseMessagingPopup.ImageSuffix);
        string textureName = this.popupValues.GetString(textureKey, string.Empty);
        
        if (string.IsNullOrEmpty(textureName))
        {
            return false;
        }
        
        if (value.target.GetComponentInChildren<UITexture>() == null)
        {
            Log.instance.Warning("BaseMessagingPopup.SetupJsonObject: JSON blob requires UITexture component on gameObject={0}", value.target.name);
            return true;
        }

        // The load callback only receives the asset name, so this map leads back to the targets.
        // A target whose image name is already mapped joins that load.
        List<GameObject> targets;
        // Example: two mappings both naming "banner" start one load, and OnImageLoaded applies it
        // to both targets.
        if (this.requestedImages.TryGetValue(textureName, out targets))
        {
            targets.Add(value.target);
            return true;
        }

        this.requestedImages.Add(textureName, new List<GameObject> { value.target });
        BehaviorSingleton<AssetManager>.instance.LoadExternalAsset<Texture>(this, textureName, this.OnImageLoaded, "LRU");
        return true;
    }

    /// <summary>
    /// A missing destination leaves ButtonAction.destination null, where the explicit path stores
    /// an empty string; OnGoToDestinationAction treats both alike.
    /// </summary>
    private void SetupButtonObject(JsonToGameObjectMapping value)
    {
        if (!value.isButton)
        {
            return;
        }

        string actionKey = string.Format("{0}{1}", value.prefix, BaseMessagingPopup.ActionSuffix);
        string action = this.popupValues.GetString(actionKey, string.Empty);
        if (string.IsNullOrEmpty(action))
        {
            return;
        }

        ButtonAction buttonAction = new ButtonAction();
        buttonAction.action = action;
        
        string destinationKey = string.Format("{0}{1}", value.prefix, BaseMessagingPopup.DestinationSuffix);
        string destination = this.popupValues.GetString(destinationKey, string.Empty);
        if (!string.IsNullOrEmpty(destination))
        {
            buttonAction.destination = destination;
        }

        this.buttonActionInformation.Add(value.target, buttonAction);
        UIEventListener.Get(value.target).onPress += this.OnButtonPressed;
    }
    
    /// <summary>
    /// By default the target is destroyed; a null target is skipped.
    /// </summary>
    protected virtual void OnJSONObjectNoVisual(JsonToGameObjectMapping objectMap)
    {
        if (objectMap.target == null)
        {
            return;
        }
        
        UnityEngine.Object.Destroy(objectMap.target);
    }

    /// <summary>
    /// Applies one loaded texture to every target waiting on that name, adding a UITexture to any
    /// target lacking one, then removes the entry so a repeat callback is ignored. A null or
    /// non-Texture asset leaves the entry in place.
    /// </summary>
    protected virtual void OnImageLoaded(string assetName, UnityEngine.Object asset)
    {
        if (asset == null)
        {
            Log.instance.Warning("Unable to find asset with name {0}", assetName);
            return;
        }
        
        if (!this.requestedImages.ContainsKey(assetName))
        {
            Log.instance.Warning("Got an asset back with name {0}, but can't map it to a Game Object", assetName);
            return;
        }

        Texture texture = asset as Texture;
        if (texture == null)
        {
            Log.instance.Warning("Got back an asset with name {0}, but can't cast it to a Texture", assetName);
            return;
        }

        foreach (GameObject parent in this.requestedImages[assetName])
        {
            UITexture textureElement = parent.GetComponentInChildren<UITexture>();
            if (textureElement == null)
            {
                Log.instance.Warning("No UITexture found on {0}, creating one", parent.name);
                textureElement = parent.AddComponent<UITexture>();
            }

            textureElement.mainTexture = texture;
        }
        this.requestedImages.Remove(assetName);
    }

    /// <summary>
    /// onPress fires with isDown true on press and false on release, so actions run on release.
    /// Dismissal follows when dismissOnButtonPressed is set, even if no stored entry matched.
    /// </summary>
    private void OnButtonPressed(GameObject whichButton, bool isDown)
    {
        // Break out early if the button isn't actually pressed
        if (isDown)
        {
            return;
        }

        foreach (KeyValuePair<GameObject, ButtonAction> kvp in this.buttonActionInformation)
        {
            if (kvp.Key == whichButton)
            {
                this.ExecuteButtonAction(whichButton, kvp.Value.action, kvp.Value.destination);
                break;
            }
        }

        if (this.dismissOnButtonPressed)
        {
            this.Dismiss();
        }
    }

    /// <summary>
    /// With tracking on, popup id 42 raises key "MessagingManager.CloseStreak.42" from 0 to 1 and
    /// saves at once. It then sends the canceled callback if requested and dismisses on every
    /// release.
    /// </summary>
    protected virtual void OnExitButtonPressed(GameObject exitButton, bool isDown)
    {
        // Break out early if the button isn't actually pressed
        if (isDown)
        {
            return;
        }

        if (LocalStorage.IsInstanceValid() && this.shouldTrackIfExitPressed)
        {
            string exitStreakString = string.Format("{0}{1}", "MessagingManager.CloseStreak.", this.popupId);
            int exitStreak = LocalStorage.instance.GetInt(exitStreakString, 0);
            exitStreak++;
            LocalStorage.instance.SetInt(exitStreakString, exitStreak);
            LocalStorage.instance.Save();
        }
        
        // Display Callback: On Cancel
        if (this.callbackTriggers.Contains(CallbackTriggerCanceled))
        {
            RegisterPopupDisplayedRequest callback = new RegisterPopupDisplayedRequest(displayPopupId, triggerId, RegisterPopupDisplayedRequest.CallbackAction.Canceled);
            callback.Send();
        }
        
        this.Dismiss();
    }

    /// <summary>
    /// Sets the same per-id streak key back to 0; ExecuteButtonAction calls it on every action
    /// button press while tracking is on.
    /// </summary>
    protected void ResetViewCount()
    {
        if (LocalStorage.IsInstanceValid())
        {
            string exitStreakString = string.Format("{0}{1}", "MessagingManager.CloseStreak.", this.popupId);
            LocalStorage.instance.SetInt(exitStreakString, 0);
            LocalStorage.instance.Save();
        }
        else
        {
            Log.instance.Warning("ResetViewCount called in BaseMessagingPopup.cs but Local Storage was not valid");
        }
    }

    /// <summary>
    /// An action other than the two constants resets the streak but does nothing else.
    /// </summary>
    private void ExecuteButtonAction(GameObject button, string action, string destination)
    {
        if (this.shouldTrackIfExitPressed)
        {
            ResetViewCount();
        }

        if (action.Equals(DismissAction))
        {
            this.OnDismissAction(button);
        }
        else if (action.Equals(GoToDestinationAction))
        {
            this.OnGoToDestinationAction(button, destination);
        }
    }
    
    protected abstract void OnDismissAction(GameObject button);

    /// <summary>
    /// An absolute http or https URI goes to the router as destination "url" with the URI as
    /// argument. Anything else, including other schemes or relative strings, is requested as a
    /// destination name with no argument. A null button also stops here with the same warning.
    /// </summary>
    protected virtual void OnGoToDestinationAction(GameObject button, string destination)
    {
        if (string.IsNullOrEmpty(destination) || button == null)
        {
            Log.instance.Warning("BaseMessagingPopup.OnGoToDestinationAction: null or empty destination!");
            return;
        }

        System.Uri uri = null;
        bool result = System.Uri.TryCreate(destination, UriKind.Absolute, out uri);
        if (result && uri != null)
        {
            if (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps)
            {
                PokerRouter.instance.RequestDestination("url", destination);
                return;
            }
        }

        // default to calling as a router destination
        PokerRouter.instance.RequestDestination(destination, null);
    }

    /// <summary>
    /// Sends only if "accepted" is among the triggers, using the ids from SetPopupId and
    /// SetTriggerId, which are 0 if never set.
    /// </summary>
    protected void RegisterPopupOnAccept()
    {
        // Display Callback: On Accept
        if (this.callbackTriggers != null && this.callbackTriggers.Contains(CallbackTriggerAccepted))
        {
            RegisterPopupDisplayedRequest callback = new RegisterPopupDisplayedRequest(displayPopupId, triggerId, RegisterPopupDisplayedRequest.CallbackAction.Accepted);
            callback.Send();
        }
    }

    protected void RegisterPopupOnDisplay()
    {
        // Display Callback: On Display
        if (this.callbackTriggers != null && this.callbackTriggers.Contains(CallbackTriggerDisplayed))
        {
            RegisterPopupDisplayedRequest callback = new RegisterPopupDisplayedRequest(displayPopupId, triggerId, RegisterPopupDisplayedRequest.CallbackAction.Displayed);
            callback.Send();
        }
    }

    /// <summary>
    /// Uses the same check and request as the exit button's canceled callback, for cancellations
    /// that do not go through that button.
    /// </summary>
    protected void RegisterPopupOnCancel()
    {
        // Display Callback: On Cancel
        if (this.callbackTriggers != null && this.callbackTriggers.Contains(CallbackTriggerCanceled))
        {
            RegisterPopupDisplayedRequest callback = new RegisterPopupDisplayedRequest(displayPopupId, triggerId, RegisterPopupDisplayedRequest.CallbackAction.Canceled);
            callback.Send();
        }
    }

    // from IDelayDisplayRegistration, used for callbacks
    public void SetPopupId(int popupId)
    {
        this.displayPopupId = popupId;
    }

    // from IDelayDisplayRegistration, used for callbacks
    public void SetTriggerId(int triggerId)
    {
        this.triggerId = triggerId;
    }

    /// <summary>
    /// Holds the action and destination captured at setup for one registered button.
    /// </summary>
    protected class ButtonAction
    {
        public string action;
        public string destination;
    }
}
}
