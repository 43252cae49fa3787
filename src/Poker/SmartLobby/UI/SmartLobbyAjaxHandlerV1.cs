/*
 * Fetches smart-lobby cards with GetSmartLobbyRequest and builds a dictionary keyed by prefab
 * name. The response is a plain array of prefab names. Each unique name gets an info whose index
 * is its position among the kept names, with empty texts and no metadata. Unsuccessful or
 * malformed responses give null, and HandleFailure does nothing.
 */
using System;
using System.Collections.Generic;

using Wellezo.Casino.Network;
using Wellezo.Casino.SmartLobby;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.SmartLobby.UI
{
	public class SmartLobbyAjaxHandlerV1 : AjaxRequestHandler<Dictionary<string, SmartLobbyCardInfo>>
	{
		private static readonly ClassLogger classLogger = new ClassLogger(typeof(SmartLobbyAjaxHandlerV1).FullName);

		protected override AjaxRequest GetRequest()
		{
			return new GetSmartLobbyRequest();
		}

		protected override Dictionary<string, SmartLobbyCardInfo> ValidateResponse(AjaxResponse response)
		{
			if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
			{
				classLogger.Error("ValidateResponse", "Received unsuccessful response from server! Check if you are being throttled by the server.", string.Empty);

				return null;
			}

			var cardData = new Dictionary<string, SmartLobbyCardInfo>();

			try
			{
				CheckableList cards = response.responseData.GetArrayCheckableStrict<CheckableList>(ResponseCardsKey);

				for (int card = 0, size = cards.Count; card < size; ++card)
				{
					string prefabName = cards.GetStringStrict(card);

					// Duplicates are skipped before indexing, so indices stay dense: [a, b, a, c]
					// gives a=0, b=1, c=2.
					if (cardData.ContainsKey(prefabName))
					{
						classLogger.Warning("ValidateResponse", "Ignoring duplicate card name", "name={0}", prefabName);

						continue;
					}

					SmartLobbyCardInfo cardInfo = new SmartLobbyCardInfo(cardData.Count, prefabName, string.Empty, string.Empty, string.Empty, null);

					cardData[prefabName] = cardInfo;
				}
			}
			catch (Exception e)
			{
				// Any strict-read failure discards the whole list rather than returning part of
				// it.
				classLogger.Error("ValidateResponse", "Failed with exception", "message={0}", e.Message);

				return null;
			}

			return cardData;
		}

		protected override void HandleFailure(AjaxResponse response)
		{
		}

		const string ResponseCardsKey = "smartLobbyCards";
	}
}
