/*
 * Keeps a label showing the current user's level. Start and OnEnable read the level right away and
 * listen for unsigned-int property changes; OnDisable and OnDestroy stop listening. Only changes
 * to "level" update the text, and levels below 1 show as 1.
 */
using UnityEngine;
using System;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.CompetitionEvents;
using Wellezo.Poker.Features.CompetitionEvents.DataSources;

namespace Wellezo.Poker.UI.Screens
{

public class TitleAndLevel : Wellezo.Casino.Unity.Behavior
{
    [RequireField] [SerializeField] private UILabel titleAndLevel;

    private void Start()
    {
        SubscribeToCurrentUser();
    }

    private void OnDestroy()
    {
        UnsubscribeFromCurrentUser();
    }

    private void OnEnable()
    {
        SubscribeToCurrentUser();
    }

    private void OnDisable()
    {
        UnsubscribeFromCurrentUser();
    }

    private void SubscribeToCurrentUser()
    {
        if (CasinoApp.instance.user == null || CasinoApp.instance.user.userData == null)
        {
            return;
        }
        PokerUserData currentUserData = CasinoApp.instance.user.userData as PokerUserData;
        if (currentUserData == null)
        {
          return;
        }
        // Removing before adding leaves one subscription when both OnEnable and Start run at
        // startup.
        currentUserData.UnsignedIntInfoChanged -= OnLevelChanged;
        currentUserData.UnsignedIntInfoChanged += OnLevelChanged;

        SetTitleAndLevelText(currentUserData.level);
    }

    private void UnsubscribeFromCurrentUser()
    {
        if(CasinoApp.instance.user == null)
        {
          return;
        }
        // Unsubscribing needs no cast to PokerUserData, because removing a handler that was never
        // added does nothing.
        UserData currentUserData = CasinoApp.instance.user.userData;
        if(currentUserData == null)
        {
          return;
        }
        currentUserData.UnsignedIntInfoChanged -= OnLevelChanged;
    }

    private void OnLevelChanged(UserData userData, string propertyName, uint oldValue, uint newValue)
    {
        // Changes to other unsigned-int properties are ignored.
        if (propertyName == "level")
        {
            SetTitleAndLevelText(newValue);
        }
    }

    private void SetTitleAndLevelText(uint level)
    {
        // For example, a level of 0 shows as "1".
        level = Math.Max(1u, level);
        if (titleAndLevel != null)
        {
            titleAndLevel.text = level.ToString();
        }
    }
}

} // namespace Wellezo.Poker.UI.Screens
