/*
 * Fetches smart-lobby cards with GetSmartLobbyRequestV2 and builds a dictionary keyed by card
 * name. Each array element is an object with a required prefab plus optional name, button, header,
 * subHeader and meta fields. The name falls back to the prefab. Indices count kept cards only, so
 * skipped entries leave no gaps. A failed response, a parse error, or no usable cards gives null.
 */
using System;
using System.Collections.Generic;

using Wellezo.Casino.Network;
using Wellezo.Casino.SmartLobby;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.SmartLobby.UI
{
	public class SmartLobbyAjaxHandlerV2 : AjaxRequestHandler<Dictionary<string, SmartLobbyCardInfo>>
	{
		private static readonly ClassLogger classLogger = new ClassLogger(typeof(SmartLobbyAjaxHandlerV2).FullName);

		protected override AjaxRequest GetRequest()
		{
			return new GetSmartLobbyRequestV2();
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

				for (int cardIndex = 0, size = cards.Count; cardIndex < size; ++cardIndex)
				{
					// Strict read: an element that is not an object throws, and the catch discards
					// the whole response.
					CheckableDictionary rawData = cards.GetDictionaryCheckableStrict<JSONDictionary>(cardIndex);

					string prefabName = rawData.GetString(ResponsePrefabKey, string.Empty);

					// Entries without a prefab are logged and skipped, whereas malformed elements
					// abort everything.
					if (string.IsNullOrEmpty(prefabName))
					{
						classLogger.Error("ValidateResponse", "Invalid card prefab name", "index={0}", cardIndex);

						continue;
					}

					CheckableDictionary metaData = rawData.GetDictionaryCheckable<JSONDictionary>(ResponseMetaKey, null);

					string cardName = rawData.GetString(ResponseCardNameKey, string.Empty);

					// The prefab fallback means two unnamed entries with the same prefab collide
					// as duplicates below.
					if (string.IsNullOrEmpty(cardName))
					{
						cardName = prefabName;
					}

					string buttonName = rawData.GetString(ResponseCardButtonKey, string.Empty);

					if (buttonName == null)
					{
						buttonName = String.Empty;
					}

					string headerText = rawData.GetString(ResponseCardHeaderKey, string.Empty);

					if (string.IsNullOrEmpty(headerText))
					{
						headerText = string.Empty;
					}

					string subHeaderText = rawData.GetString(ResponseCardSubHeaderKey, string.Empty);

					if (string.IsNullOrEmpty(subHeaderText))
					{
						subHeaderText = string.Empty;
					}

					// The duplicate check uses the final card name, and the first entry wins.
					// Example: [{prefab:p},{prefab:p,name:x}] keeps p=0 and x=1.
					if (cardData.ContainsKey(cardName))
					{
						classLogger.Warning("ValidateResponse", "Ignoring duplicate card name", "name={0}", cardName);

						continue;
					}

					cardData[cardName] = new SmartLobbyCardInfo(
						cardData.Count,
						prefabName,
						buttonName,
						headerText,
						subHeaderText,
						metaData);
				}
			}
			catch (Exception e)
			{
				classLogger.Error("ValidateResponse", "Failed with exception", "message={0}", e.Message);

				return null;
			}

			// An array with no usable cards is treated like a failure, whereas V1 returns an empty
			// dictionary in that case.
			if (cardData.Count == 0)
			{
				return null;
			}

			return cardData;
		}

		protected override void HandleFailure(AjaxResponse response)
		{
		}

		const string ResponseCardsKey = "smartLobbyCards";

		const string ResponseMetaKey = "meta";

		const string ResponseCardNameKey = "name";

		const string ResponseCardButtonKey = "button";

		const string ResponseCardHeaderKey = "header";

		const string ResponseCardSubHeaderKey = "subHeader";

		const string ResponsePrefabKey = "prefab";
	}
}
