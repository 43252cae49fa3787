/*
 * Drives the Leagues entry button. It finds its display root and parent grid by name and requests
 * the Leagues feature. Once the feature arrives, it registers a router destination that opens the
 * leagueboard or end-of-season popup, and subscribes to the feature's leaderboard and user-status
 * events, which toggle the effect objects and the rank change label. A new Smartfox session
 * unsubscribes and re-requests the feature. If the first request fails, the button hides itself
 * and repositions its grid. OnDestroy cancels the request and removes the destination, the event
 * handlers and the session handler.
 */
using UnityEngine;
using Wellezo.Poker.Smartfox;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;

namespace Wellezo.Poker.Unity.Leagues
{
  public class LeaguesButton : Behavior
  {
    /// <summary>
    /// Scene object names looked up by SetUpGridElements; if a lookup fails, the inspector values
    /// of displayRoot and parentGrid stay in use.
    /// </summary>
    private const string DisplayRootGameobject = "01Leagues";
    private const string ParentUiGridGameObject = "BottomLeftGrid";
	  public const string CreateLeagueboardDestination = "LeaguesCreateLeagueboard";
    public const string LeagueboardPrefabName = "LeagueboardContainer";
    public const string EndOfSeasonPopupName = "LeaguesEOSContainer";
    public const string HaveShownButtonStorageKey = "leagues.haveShownButton";

    public GameObject displayRoot;
    public GameObject endOfWeekEffectsRoot;
    public GameObject endOfSeasonEffectsRoot;
    public UILabel rankChangeLabel;

    private GameObject activeLeaguesboard;
    /// <summary>
    /// Starts as the empty cancelable so Cancel can be called in OnDestroy or OnNewSmartfoxSession
    /// before any real request exists.
    /// </summary>
    private ICancelable leaguesFeatureRequest = EmptyCancelable.Instance;

    public UIGrid parentGrid;

    private void Start()
    {
      // These asserts check the inspector values, before SetUpGridElements may replace displayRoot
      // with the object found by name.
      AssertTrue(displayRoot != null, "LeaguesButton: Display Root must be set");
      AssertTrue(rankChangeLabel != null, "LeaguesButton: Rank Change Label not set");

      SetUpGridElements();

      leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesFeature>(LeaguesFeatureInitialized, LeaguesFeatureFailed, false);
      // Effects start hidden; only UpdateEffects turns them on, once the feature is known.
      DisableEffects();
    }

    private void OnDestroy()
  	{
      leaguesFeatureRequest.Cancel();
  		PokerRouter.instance.RemoveDestination(CreateLeagueboardDestination);
      UnsubscribeFromLeaguesEvents();
      SmartfoxConnectionManager.instance.newActiveSession -= OnNewSmartfoxSession;
  	}

    private void UnsubscribeFromLeaguesEvents()
    {
      // When the feature is no longer cached, nothing can be unsubscribed here.
      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature> ("feature.UnifiedClient.Leagues");

      if (leaguesFeature != null)
      {
        leaguesFeature.BucketLeaderboardChanged -= BucketLeaderboardChanged;
        leaguesFeature.UserStatusChanged -= OnUserStatusChanged;
      }
    }

    private void LeaguesFeatureInitialized(LeaguesFeature leaguesFeature)
    {
      // This callback runs again after every new session, so the destination is added only when it
      // is not yet registered.
      if (!PokerRouter.instance.IsDestinationValid(CreateLeagueboardDestination))
  		{
  			PokerRouter.instance.AddDestination(CreateLeagueboardDestination, OnCreateLeagueboard);
  		}

  		// Removing before adding keeps exactly one handler no matter how many times this callback
  		// has run; the feature events below follow the same pattern.
  		SmartfoxConnectionManager.instance.newActiveSession -= OnNewSmartfoxSession;
  		SmartfoxConnectionManager.instance.newActiveSession += OnNewSmartfoxSession;


      
    		leaguesFeature.BucketLeaderboardChanged -= BucketLeaderboardChanged;
        leaguesFeature.BucketLeaderboardChanged += BucketLeaderboardChanged;

        leaguesFeature.UserStatusChanged -= OnUserStatusChanged;
        leaguesFeature.UserStatusChanged += OnUserStatusChanged;

      UpdateEffects();
    }

    private void LeaguesFeatureFailed()
    {
      // Hides the button and lets the grid close the gap it leaves.
      SetActive(false);
    }
  	

    private void OnNewSmartfoxSession(SmartfoxSession oldSession, SmartfoxSession newSession)
    {
      // Only a switch away from a PokerSession stops this handler from hearing later sessions;
      // other session switches keep it subscribed.
      PokerSession prevPlayerSession = oldSession as PokerSession;
      if (prevPlayerSession != null)
      {
        SmartfoxConnectionManager.instance.newActiveSession -= OnNewSmartfoxSession;
      }

      UnsubscribeFromLeaguesEvents();
      leaguesFeatureRequest.Cancel();
      // The re-request gives no failure callback, so a failure at this point does not hide the
      // button.
      leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesFeature>(LeaguesFeatureInitialized, false);
    }

    private void BucketLeaderboardChanged()
    {
      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");

      if (leaguesFeature != null)
      {
        UpdateEffects();

        // A positive delta gets an explicit sign (3 shows "+3"), and a negative one keeps its own
        // (-2 shows "-2"). Zero leaves whatever text the label already had.
        int rankDelta = leaguesFeature.bucketRankDelta;

        if(rankDelta > 0)
        {
          rankChangeLabel.text = string.Format("+{0}", rankDelta);
        }
        else if(rankDelta < 0)
        {
          rankChangeLabel.text = rankDelta.ToString();
        }
      }
    }

    private void OnUserStatusChanged(LeaguesFeature.UserStatus newStatus)
    {
      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");

      if (leaguesFeature != null)
      {
        DisableEffects();
        UpdateEffects();
      }
    }

    /// <summary>
    /// Router handler for the create-leagueboard destination. The end-of-season popup takes
    /// precedence over the leagueboard.
    /// </summary>
    private void OnCreateLeagueboard(string destination, object data)
    {
      DisableEffects();

      if (ShouldShowEndOfSeason())
      {
        PopupFactory.instance.CreatePopup(EndOfSeasonPopupName, null, false);
        return;
      }

      // Unity's overloaded equality treats a destroyed GameObject as null, so this blocks a second
      // leagueboard only while the first one still exists.
      if (activeLeaguesboard != null)
      {
        return;
      }

      PopupFactory.instance.CreatePopup(LeagueboardPrefabName, delegate(GameObject leaguesboard)
      {
        // Set when the popup instance is created, which is what UpdateEffects and the check above
        // rely on.
        activeLeaguesboard = leaguesboard;
      }, false);
    }

    /// <summary>
    /// End of season wins over a new interval, so at most one effect is shown. Both are hidden
    /// while a leagueboard is open or when the feature is not cached.
    /// </summary>
    private void UpdateEffects()
    {
      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");

      bool showEndOfSeason;
      bool showNewInterval;

      if (leaguesFeature != null && activeLeaguesboard == null)
      {
        showEndOfSeason = leaguesFeature.showEndOfSeasonFlow;
        showNewInterval = !showEndOfSeason && leaguesFeature.showNewIntervalFlow;
      }
      else
      {
        showEndOfSeason = false;
        showNewInterval = false;
      }

      if (endOfSeasonEffectsRoot != null)
      {
        endOfSeasonEffectsRoot.SetActive(showEndOfSeason);
      }

      if (endOfWeekEffectsRoot != null)
      {
        endOfWeekEffectsRoot.SetActive(showNewInterval);
      }
    }

    private void DisableEffects()
    {
      if (endOfWeekEffectsRoot != null)
      {
        endOfWeekEffectsRoot.SetActive(false);
      }

      if (endOfSeasonEffectsRoot != null)
      {
        endOfSeasonEffectsRoot.SetActive(false);
      }
    }

    /// <summary>
    /// End of season is shown only with an active session and the feature's end-of-season flag set.
    /// Outside the main lobby, the table feature and its table must also exist and the user must
    /// not be seated.
    /// </summary>
    private bool ShouldShowEndOfSeason()
    {
      SmartfoxSession session = SmartfoxConnectionManager.instance.activeSession;

      if (session == null)
      {
        return false;
      }

      // If not in lobby, check whether user is already seated
      if (session.roomId != (int)LobbyType.MAIN)
      {
        Poker.Table.PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<Poker.Table.PokerTableFeature>("PokerTableFeature");

        if (tableFeature == null || tableFeature.table == null || tableFeature.table.IsUserSeated())
        {
          return false;
        }
      }

      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");

      if (leaguesFeature == null)
      { 
        return false;
      }

      if (!leaguesFeature.showEndOfSeasonFlow)
      {
        return false;
      }

      return true;
    }

    private void SetUpGridElements()
    {
      // GameObject.Find matches active objects only. Either failed lookup returns early, leaving
      // the remaining field at its inspector value.
      GameObject displayRootObject = GameObject.Find(DisplayRootGameobject);
      if(displayRootObject == null)
      {
        Log.instance.Warning("DisplayRoot is null: Set the name of the displayroot to 01Leagues in LeaguesButton");
        return;
      }

      displayRoot = displayRootObject;

      GameObject parentUiGridObject = GameObject.Find(ParentUiGridGameObject);
      if(parentUiGridObject == null)
      {
        Log.instance.Warning("BottomLeftGrid is null: Set the name of the Grid to BottomLeftGrid in LeaguesButton");
        return;
      }

      parentGrid = parentUiGridObject.GetComponent<UIGrid>();

      AssertTrue(parentGrid != null, "LeaguesButton: parentGrid must be set");
    }

    private void SetActive(bool show)
    {
      // Both references are needed, because hiding the root without repositioning would leave a
      // hole in the grid.
      if(displayRoot == null || parentGrid == null)
      {
        Log.instance.Error("SetActive: DisplayRoot is {0} , parentGrid is {1}", displayRoot, parentGrid);
        return;
      }

      displayRoot.SetActive(show);
      parentGrid.Reposition();
    }
  }
}
