/*
 * A settings button that appears only when a lever flag is on and the current user is a Facebook
 * user. A press first stamps tracking fields on the user, then sends a "click" track request and
 * dismisses the parent popup if there is one. Success and failure of that request both lead to the
 * Facebook permission prompt. The button then waits for the user's loginCompleted event, which
 * clears the in-progress flag so the next press is accepted.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker;

public class EditFacebookPermissionsButton : Wellezo.Casino.Unity.Behavior
{
    public const string ButtonClickZtrackCounter = "edit_facebook_permissions";
    public const string ButtonClickZtrackKingdom = "settings_account_info";

    public const string ShowEditFacebookPermissionButtonLeverKey = "feature.UnifiedClient.ShowEditFacebookPermissionButton";

    /// <summary>
    /// Looked up on the parent in Awake; when it is null, the default tracking constants are used
    /// and there is no popup to dismiss.
    /// </summary>
    private OneTimeFacebookPermissionsPopup permissionsPopup;

    /// <summary>
    /// Set by an accepted press and cleared only in HandleUserLoginCompleted, so presses are
    /// ignored until the permission flow's login completes.
    /// </summary>
    private bool editPermissionsInProgress = false;

    public void Awake()
    {
        if(this.gameObject.transform.parent != null)
        {
            this.permissionsPopup =  this.gameObject.transform.parent.GetComponent<OneTimeFacebookPermissionsPopup>();
        }
    }

    public void Start()
    {
        // A missing lever reads as false, which keeps the button hidden.
        bool shouldShow = CasinoApp.instance.levers.Get<bool>(ShowEditFacebookPermissionButtonLeverKey,false);    // set default to false
        FacebookUser fbUser = CasinoApp.instance.user as FacebookUser;
        bool shouldBeActive = (shouldShow && (null != fbUser));
        gameObject.SetActive(shouldBeActive);
    }

    public void OnPress (bool isDown)
    {
        FacebookUser fbUser = CasinoApp.instance.user as FacebookUser;
        if (null == fbUser)
        {
            return;
        }
        // Ignores presses that PressInsideSelf rejects, and any press while an edit is still
        // pending.
        if (UnityExtensionMethods.PressInsideSelf(this, isDown) == false || this.editPermissionsInProgress)
        {
            return;
        }
        this.editPermissionsInProgress = true;

        if (this.permissionsPopup != null) 
        {
            fbUser.ztrackCounterCounter = this.permissionsPopup.popupZtrackCounter;
            fbUser.ztrackCounterKingdom = this.permissionsPopup.popupZtrackKingdom;
        } 
        else 
        {
            fbUser.ztrackCounterCounter = ButtonClickZtrackCounter;
            fbUser.ztrackCounterKingdom = ButtonClickZtrackKingdom;
        }

        // The same handler serves success and failure, so the permission prompt opens whether or
        // not tracking succeeds.
        fbUser.SendTrackRequest(
                                    "click",
                                    null,
                                    new AjaxResponseHandler(HandleResponse),
                                    new AjaxResponseHandler(HandleResponse)
                               );
        
        // if permissions popup exists, dismiss it
        if (this.permissionsPopup != null)
        {
            this.permissionsPopup.Dismiss(); 
        }
    }

    public void OnDestroy()
    {
        User currentUser = CasinoApp.instance.user;

        if (currentUser != null)
        {
            // Drops the subscription in case this object is destroyed before the login completes.
            currentUser.loginCompleted -= this.HandleUserLoginCompleted;
        }
    }

    private void HandleResponse(AjaxResponse response)
    {
        PromptFacebookPermissionsDialog();
    }

    private void PromptFacebookPermissionsDialog()
    {
        FacebookUser fbUser = CasinoApp.instance.user as FacebookUser;

        if (null != fbUser)
        { 
           PokerRouter.instance.OnFacebookPermissionRefreshFlowInitiatedByUser();
           // Removing before adding keeps a single subscription even if the prompt runs more than
           // once.
           fbUser.loginCompleted -= this.HandleUserLoginCompleted;
           fbUser.loginCompleted += this.HandleUserLoginCompleted;
           fbUser.PromptFacebookPermissions();
        }
    }

    private void HandleUserLoginCompleted(User user) 
    {
        // A one-shot handler: it unsubscribes itself so later logins do not touch this button.
        user.loginCompleted -= this.HandleUserLoginCompleted;
        this.editPermissionsInProgress = false; 
    }    
}
