using UnityEngine;

using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI;

namespace Wellezo.Casino.Unity.Compilation
{
    public class FeatureRegistrant
    {
        /// <summary>
        /// Safe to call repeatedly. The ScreenFeatureDependencies component marks an object as
        /// registered, and its presence makes later calls return at once.
        /// </summary>
        public static void RegisterFeaturesInScreen(GameObject gameObject)
        {
            // Don't compile the game object more than once
            if (null != gameObject.GetComponent<ScreenFeatureDependencies>())
            {
                return;
            }

            // Attach a feature dependencies component to it.
            var scriptAssetDependencies = gameObject.AddComponent<ScreenFeatureDependencies>();

            // Register the screen's feature dependencies
            scriptAssetDependencies.RegisterFeatureDependencies();
        }
    }
}
