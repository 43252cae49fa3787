/*
 * Parses one outro treatment from the server payload: the finishing rank it applies to, the prefab
 * to show, and an optional next raw score. It keeps the whole payload for later reads. The payload
 * is accepted only if five mandatory keys are present; otherwise isValidModel is false and every
 * other property keeps its default. Image URLs listed under "url" are requested from the asset
 * manager as soon as the model is built.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Lobby;

using UnityEngine;

namespace Wellezo.Poker.Features.TournamentOutros.DataModels
{
    public class TournamentOutroTreatmentModel
    {
        public const string EligibleRankKey = "r";
        public const string OutroPrefabNameKey = "pn";
        public const string PopupColorHexKey = "tc";
        public const string TitleTextKey = "tt";
        public const string ButtonTextKey = "but";
        public const string UrlKey = "url";
        public const string NextRawScoreKey = "rs";

        private static Wellezo.Casino.Unity.Assets.AssetManager.AssetLoadHandler afm; 

        public TournamentOutroTreatmentModel(CheckableDictionary payload)
        {
            // If validation fails, nothing is read. eligibleRankForConfig stays 0, outroPrefabName
            // and serverData stay null, and nextRawScore stays 0.
            isValidModel = ValidateMandatoryFields(payload);
            if (isValidModel)
            {
                eligibleRankForConfig = payload.GetUnsignedIntStrict(TournamentOutroTreatmentModel.EligibleRankKey);
                outroPrefabName = payload.GetStringStrict(TournamentOutroTreatmentModel.OutroPrefabNameKey);
                serverData = payload;
                PreloadEligibleImages(payload);
                // "rs" is optional. A missing value becomes -1, and the stat reporter only uses
                // this score when it is 0 or more.
                nextRawScore = payload.GetInt(TournamentOutroTreatmentModel.NextRawScoreKey, -1);
            }
        }

        public bool isValidModel { get; private set; }

        public uint eligibleRankForConfig { get; private set; }

        public string outroPrefabName { get; private set; }

        public int nextRawScore { get; private set; }
        
        /// <summary>
        /// Null for invalid models. The stat reporter checks it before trusting nextRawScore.
        /// </summary>
        public CheckableDictionary serverData { get; private set; }

        /// <summary>
        /// "tc", "tt" and "but" are required here but not read by this class; they stay reachable
        /// through serverData.
        /// </summary>
        private bool ValidateMandatoryFields(CheckableDictionary payload)
        {
            if (payload == null)
            {
                Singleton<Log>.instance.Error("class=\"{0}\" msg=\"Attempted to initialize class with a null payload\"", GetType().FullName);
                return false;
            }

            return payload.Contains(TournamentOutroTreatmentModel.EligibleRankKey)
            && payload.Contains(TournamentOutroTreatmentModel.OutroPrefabNameKey)
            && payload.Contains(TournamentOutroTreatmentModel.PopupColorHexKey)
            && payload.Contains(TournamentOutroTreatmentModel.TitleTextKey)
            && payload.Contains(TournamentOutroTreatmentModel.ButtonTextKey);
        }

        private void PreloadEligibleImages(CheckableDictionary payload)
        {
            // The "url" entry is optional; without it no images are requested.
            CheckableDictionary imageUrls = payload.GetDictionaryCheckable<CheckableDictionary>(TournamentOutroTreatmentModel.UrlKey);
            if (imageUrls == null)
            {
                return;
            }
            // Keys are file names and values are URLs. A missing value is passed on as an empty
            // string. The load callback discards the asset, so each load is done only for its
            // effect inside the asset manager, and all of them share the profile picture cache
            // strategy.
            foreach(string filename in imageUrls.keys)
            {
                BehaviorSingleton<AssetManager>.instance.LoadExternalAsset<Texture2D>(this, imageUrls.GetString(filename, string.Empty), (string assetPath, UnityEngine.Object asset) => {}, ProfilePictureCacheStrategy.Name);
            }
        }
    }
}
