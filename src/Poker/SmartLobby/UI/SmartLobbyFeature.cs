/*
 * Loads the lobby card definitions through an AJAX request and serves them by card name. The
 * constructor reads the protocol version from a lever and chooses the V2 handler for version 2, or
 * the V1 handler otherwise. Init sends the request. The success or failure callback finishes
 * feature initialization, and success also stores the parsed card dictionary. Dispose cancels any
 * outstanding request. Until success arrives the dictionary is empty, so lookups return null and
 * GetCardNames returns an empty set.
 */
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using System;
using System.Collections.Generic;

namespace Wellezo.Poker.SmartLobby.UI
{
    [CasinoFeature(Name)]
    public class SmartLobbyFeature : Wellezo.Casino.FeatureFramework.Feature
    {
        public const string Channel = "SmartLobby";
        public const string Name = "SmartLobby";

        private const int DefaultProtocolVersion = 1;

        /// <summary>
        /// Starts at the default and is then overwritten by the constructor with the lever value.
        /// </summary>
        public int protocolVersion = DefaultProtocolVersion;
        private AjaxRequestHandler<Dictionary<string, SmartLobbyCardInfo>> ajaxHandler = null;
        /// <summary>
        /// Replaced as a whole by the parsed response, not merged.
        /// </summary>
        private Dictionary<string, SmartLobbyCardInfo> cardInfoDict = new Dictionary<string, SmartLobbyCardInfo>();

        public SmartLobbyFeature()
        {
            protocolVersion = GetProtocolVersion();
            ajaxHandler = GetAjaxRequestHandler(protocolVersion);
        }

        private int GetProtocolVersion()
        {
            // Only values above 2 are reset. A lever value of 3 logs an error and gives 1. A value
            // of 0 is kept in protocolVersion but still falls to the V1 handler through the
            // default branch below.
            int protocolVersion = CasinoApp.instance.levers.Get("feature.UnifiedClient.smartLobbyVersion", DefaultProtocolVersion);

            if (protocolVersion > 2)
            {
                Singleton<Log>.instance.Error("SmartLobbyFeature method=\"GetAjaxRequestHandler\" msg=\"Unsupported protocol version\" fallback={0} requestedVersion={1}", DefaultProtocolVersion, protocolVersion);
                protocolVersion = DefaultProtocolVersion;
            }

            return protocolVersion;
        }

        private AjaxRequestHandler<Dictionary<string, SmartLobbyCardInfo>> GetAjaxRequestHandler(int smartLobbyProtocolVersion)
        {
            AjaxRequestHandler<Dictionary<string, SmartLobbyCardInfo>> ajaxHandler = null;

            switch (smartLobbyProtocolVersion)
            {
                case 2:
                    ajaxHandler = new SmartLobbyAjaxHandlerV2();
                    break;
                case 1:
                default:
                    ajaxHandler = new SmartLobbyAjaxHandlerV1();
                    break;
            }

            return ajaxHandler;
        }

        protected override void Init()
        {
            ajaxHandler.SendRequest(HandleSuccess, HandleFailure);
        }
        
        protected override void Dispose(bool disposing)
        {
            ajaxHandler.CancelRequest();
            base.Dispose(disposing);
        }

        protected void HandleFailure()
        {
            // Failure leaves the empty card dictionary in place.
            FinishInitialization(false, true);
        }

        protected void HandleSuccess(Dictionary<string, SmartLobbyCardInfo> parsedResponse)
        {
            cardInfoDict = parsedResponse;
            FinishInitialization(true, true);
        }

        public SmartLobbyCardInfo GetCardInfoByName(string cardName)
        {
            SmartLobbyCardInfo cardInfo = null;

            // A null or empty name, or a name that is not in the dictionary, gives null.
            if (!String.IsNullOrEmpty(cardName) && cardInfoDict != null)
            {
                cardInfoDict.TryGetValue(cardName, out cardInfo);
            }

            return cardInfo;
        }

        public HashSet<string> GetCardNames()
        {
            // Returns a copy, so callers can change the set without touching the dictionary.
            return new HashSet<string>(cardInfoDict.Keys);
        }
    }
}
