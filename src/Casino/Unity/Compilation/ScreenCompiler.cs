/*
 * Prepares a screen's root object by registering its feature dependencies and then replacing its
 * prefabs with markers. A null object, as passed when the scene exits, is skipped.
 */
using UnityEngine;

using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Compilation;

namespace Wellezo.Casino.Unity.Compilation
{
    public class ScreenCompiler
    {
        public static void CompileScreen(GameObject gameObject)
        {
            if (null == gameObject)
            {
                // Early bail for exit scene
                return;
            }

            FeatureRegistrant.RegisterFeaturesInScreen(gameObject);

            PrefabReplacer.ReplacePrefabsWithMarkers(gameObject);
        }
    }
}
