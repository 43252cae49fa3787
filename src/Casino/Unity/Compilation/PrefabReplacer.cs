using System;

using UnityEngine;

using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;

namespace Wellezo.Casino.Unity.Compilation
{
    public class PrefabReplacer
    {
        /// <summary>
        /// Unlike feature registration, a second call on the same object throws, because the
        /// ScreenPrefabDependencies component added below already exists.
        /// </summary>
        public static void ReplacePrefabsWithMarkers(GameObject gameObject)
        {
            if (null != gameObject.GetComponent<ScreenPrefabDependencies>())
            {
                // Don't screen compile the game object more than once
                throw new Exception("PrefabReplacer.ReplacePrefabsWithMarkers found screen dependencies");
            }

            // Attach a prefab dependencies component to it.
            var screenPrefabDependencies = gameObject.AddComponent<ScreenPrefabDependencies>();

            // Replace all the prefabs with ScreenCompiler component markers
            screenPrefabDependencies.RegisterPrefabDependencyComponents();
        }
    }
}
