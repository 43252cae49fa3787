using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Challenges;
using Wellezo.Poker.SmartLobby.UI;
#if UNITY_EDITOR
    using UnityEditor;
#endif
namespace Wellezo.Poker.UI.Screens
{
    public class LobbyGameMetaController : Behavior
    {
        [Wellezo.Casino.RequireField][SerializeField] private GameObject cardBackground;
        [Wellezo.Casino.RequireField][SerializeField] private UIGrid buttonGrid;
        [Wellezo.Casino.RequireField][SerializeField] private ChallengesLobbyButtonController challengesButton;
        [Wellezo.Casino.RequireField][SerializeField] private UIWidget backgroundCard;
        [Wellezo.Casino.RequireField][SerializeField] private UISprite[] metaButtons;
        [Wellezo.Casino.RequireField][SerializeField] private FillSmartLobbyScript lobbyCardScript;
        [Wellezo.Casino.RequireField][SerializeField] private string leaguesV2ButtonPrefabName = "LeaguesV2LobbyButton";

        private ICancelable challengesFeatureRequest = EmptyCancelable.Instance;

        private void Start()
        {
            challengesButton.gameObject.SetActive(CasinoApp.instance.levers.Get<bool>("feature.UnifiedClient.ChallengesFeature", false));
            UpdateCardDisplay();
            RequestChallenges();

            if (CasinoApp.instance.levers.Get<bool>("feature.UnifiedClient.LeaguesV2Feature", false))
            {
                AssetManager.instance.Load<GameObject>(gameObject, leaguesV2ButtonPrefabName, OnLeaguesV2ButtonLoaded);
            }
        }

        private void OnDestroy()
        {
            challengesFeatureRequest.Cancel();

            ChallengesFeature challengesFeature = CasinoApp.instance.features.GetCached<ChallengesFeature>("feature.UnifiedClient.ChallengesFeature");
            if (challengesFeature != null)
            {
                challengesFeature.challengesDataFetched -= OnChallengesDataFetched;
            }

            if (AssetManager.IsInstanceValid())
            {
                AssetManager.instance.RemoveRequestHandlersForObject(gameObject);
            }
        }

        private void RequestChallenges ()
        {
            challengesFeatureRequest = CasinoApp.instance.features.RequestAndSubscribe<ChallengesFeature>(OnChallengesFeatureLoaded);
        }

        private void OnChallengesFeatureLoaded(ChallengesFeature challengesFeature)
        {
            OnChallengesDataFetched(true);

            challengesFeature.challengesDataFetched -= OnChallengesDataFetched;
            challengesFeature.challengesDataFetched += OnChallengesDataFetched;
        }

        private void OnChallengesDataFetched(bool isSuccess)
        {
            if (isSuccess)
            {
                challengesButton.gameObject.SetActive(true);
                challengesButton.OnChallengesDataFetched(true);
                UpdateCardDisplay();
            }
        }

        void OnLeaguesV2ButtonLoaded(string name, Object loadedObject)
        {
            GameObject buttonObj = buttonGrid.gameObject.InstantiateInView((loadedObject as GameObject));

            if (buttonObj == null)
            {
                Singleton<Log>.instance.Error("LobbyGameMetaController: Unable to load LeaguesV2 button prefabName=\"{0}\"", leaguesV2ButtonPrefabName);
                return;
            }

            UpdateCardDisplay();
        }

        private void UpdateCardDisplay()
        {
            //If only one button is showing, show the card background
            cardBackground.SetActive(GetEnabledChildCountForButtonGrid() == 1);

            CasinoUtility.InvokeAfterFrames(2, this, () =>
            {
                lobbyCardScript.ScrollToFirstActiveCard();
            }); //UIScrollView or UICenterCards repositions on a one frame delay, so this runs after that

            buttonGrid.Reposition();
        }

        private int GetEnabledChildCountForButtonGrid()
        {
            int activeChildren = 0;
            foreach (Transform t in buttonGrid.transform)
            {
                if (t.gameObject.activeSelf)
                {
                    activeChildren++;
                }
            }
            return activeChildren;
        }

        public float SpaceBetweenCardsAndButtons()
        {
            //First, grab the length of the card
            float cardLength = backgroundCard.localSize.x;

            //Next, grab longest menu button length
            float buttonLength = 0;
            foreach (UISprite button in metaButtons)
            {
                if (buttonLength < button.localSize.x)
                {
                    buttonLength = button.localSize.x;
                }
            }

            return Mathf.Abs(buttonLength - cardLength);
        }
    }

}
