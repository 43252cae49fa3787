/*
 * Holds one lobby card's definition: its index, prefab name, optional texts and metadata.
 * SmartLobbyFeature stores these by name, and the texts match SmartLobbyCard.Initialize's optional
 * parameters, where null or empty falls back to the default localized keys.
 */
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.SmartLobby.UI
{
    public class SmartLobbyCardInfo
    {
        public readonly int index;
        public readonly string prefabName;
        public readonly string buttonName;
        public readonly string headerText;
        public readonly string subHeaderText;
        public readonly CheckableDictionary metaData;

        public SmartLobbyCardInfo(int index, string prefabName, string buttonName, string headerText, string subHeaderText, CheckableDictionary metaData)
        {
            this.index = index;
            this.prefabName = prefabName;
            this.buttonName = buttonName;
            this.headerText = headerText;
            this.subHeaderText = subHeaderText;
            this.metaData = metaData;
        }
    }
}
