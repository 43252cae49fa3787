/*
 * Positions this widget at one of two anchor objects depending on whether the loyalty feature
 * loaded and which screen is showing. A press inside it opens the current user's own profile popup
 * and records a tracking counter. The profile popup is reached through an asynchronous feature
 * request whose handle is kept so HandleOnDestroy can cancel it.
 */
using System.Collections;
using System.Collections.Generic;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.Unity.Profile;
using Wellezo.Poker.UI.Loyalty;
using UnityEngine;
using Wellezo.Casino.Loyalty;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Message;


namespace Wellezo.Poker.UI
{
    /// <summary>
    /// Script for controlling the behavior when pressing the Player Profile Stack
    /// pops up a small popup when the user taps on the player pic.
    /// </summary>

public class PlayerProgressDisplay : LoyaltyUIUpdater 
{
    /// <summary>
    /// Used only when the loyalty feature loaded and the table screen is not showing.
    /// </summary>
    [SerializeField, RequireField]
    private GameObject loyaltyAnchor;
    [SerializeField, RequireField]
    private GameObject nonLoyaltyAnchor;

    /// <summary>
    /// Starts as EmptyCancelable so HandleOnDestroy can call Cancel with no null check, even if no
    /// press ever happened. Each ShowProfilePopup call overwrites it, so only the latest request
    /// gets cancelled.
    /// </summary>
    private ICancelable userProfileFeatureRequest = EmptyCancelable.Instance;

    protected override void HandleFeatureLoadSuccess(LoyaltyFeature loyaltyFeature)
    {
        // At the table screen the non-loyalty anchor wins even though the feature loaded, which
        // matches the failure placement.
        if (BehaviorSingleton<ScreenManager>.instance.AtTableScreen())
        {
            transform.position = nonLoyaltyAnchor.transform.position;
        }
        else
        {
            transform.position = loyaltyAnchor.transform.position;
        }
    }

    protected override void HandleFeatureLoadFail()
    {
        transform.position = nonLoyaltyAnchor.transform.position;
    }

    public void OnPress(bool isDown)
    {
        if (this.PressInsideSelf(isDown))
        {
            string kingdom = "social";
            string phylum = null;
            string klass = "profile_self";
            string family = ZTrackUtil.CurrentLocation();
            string genus = null;
            string specise = null;
            string genusSource = "click";

            ShowProfilePopup();
           
            // With no current location the same fields go to FailedToMakeZTrackCall instead of
            // being appended as a counter.
            if (family == null)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(kingdom, phylum, klass, family, genus, specise, genusSource);
            }
            else
            {
                Singleton<ZTrackPhpWrapper>.instance.AppendCounter(kingdom, phylum, klass, family, genus, specise, genusSource);
            }
        }
    }

    /// <summary>
    /// Displays the popup and attaches the user profile. Asynchronously
    /// </summary>
    public void ShowProfilePopup()
    {
        userProfileFeatureRequest = CasinoApp.instance.features.Request<UserProfile>(RetrievedProfileFeature, false);
    }

    protected override void HandleOnDestroy()
    {
        userProfileFeatureRequest.Cancel();
    }

    /// <summary>
    /// The profile is shown only when a current user exists and its data is PokerUserData;
    /// otherwise the callback does nothing.
    /// </summary>
    private void RetrievedProfileFeature(UserProfile userProfile)
    {
        User target = CasinoApp.instance.user;

        if (target != null && target.userData is PokerUserData)
        {
            userProfile.ShowProfileForSelf();
        }
    }
}
}
