using System.Collections.Generic;

namespace Wellezo.Casino.Unity.UI.Popups
{
    /// <summary>
    /// Marks an object of the table screen as one of its layers, so that the layer can be found
    /// and shown or hidden as a whole while the screen is up.
    /// </summary>
    public class TableScreenLayer : Behavior
    {
        private static readonly List<TableScreenLayer> activeLayers = new List<TableScreenLayer>();

        public TableScreenLayerType layerType = TableScreenLayerType.Table;

        private void OnEnable()
        {
            if (!activeLayers.Contains(this))
            {
                activeLayers.Add(this);
            }
        }

        private void OnDisable()
        {
            activeLayers.Remove(this);
        }

        /// <summary>
        /// The shown layer of that type, null when the table screen has none.
        /// </summary>
        public static TableScreenLayer Find(TableScreenLayerType type)
        {
            foreach (TableScreenLayer layer in activeLayers)
            {
                if (layer.layerType == type)
                {
                    return layer;
                }
            }
            return null;
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }
    }
}
