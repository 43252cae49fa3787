/*
 * Keeps one static map from backend Card values to their CardSprite. Sprites are added through
 * RegisterCardSprite and looked up by RetrieveCardSprite. A null or unregistered card yields null,
 * and unregistered lookups are logged.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Platform.Poker;
using Wellezo.Poker.UI;

namespace Wellezo.Poker.Unity.Table
{
    public static class CardMappingManager
    {
        public const string Channel = "CardMappingManager";

        /// <summary>
        /// Keys are matched by Card's equality, and the map is shared by all callers for the
        /// lifetime of the app domain.
        /// </summary>
        static Dictionary<Wellezo.Casino.Platform.Poker.Card, CardSprite> cardSpriteLookupTable = new Dictionary<Card, CardSprite>();

        //----------------------------------------------//
        //      Card Mapping BE --> FE                  //
        //----------------------------------------------//
        public static void RegisterCardSprite(CardSprite sprite, Card cardData)
        {
            if (cardData != null)
                cardSpriteLookupTable[cardData] = sprite;
        }

        public static CardSprite RetrieveCardSprite(Card cardData)
        {
            if(cardData == null)
                return null;
            
            if(cardSpriteLookupTable.ContainsKey(cardData) == false)
            {
                // The miss is only logged, and callers receive null.
                Log.instance.Channel(Channel, "RetrieveCardSprite was called with:(" + cardData.rank + "-" + cardData.suit + ") but did not have a valid lookup set");
                return null;
            }
            
            return cardSpriteLookupTable[cardData];
        }
    }
}
