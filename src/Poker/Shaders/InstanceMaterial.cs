/*
 * Gives this object's renderer its own copy of its material and tints it with theColor when the
 * component wakes.
 */
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Shaders
{
    public class InstanceMaterial : Behavior
    {
        private Renderer rendererComponent;

        public Color theColor = Color.white;

        private void Awake()
        {
            rendererComponent = this.GetComponent<Renderer>();

            if (null != rendererComponent)
            {
                // Reading Renderer.material in Unity returns a per-renderer instance of the shared
                // material, so the tint reaches only this object.
                Material material = rendererComponent.material;
                rendererComponent.material = material;
                SetMaterialColor();
            }
        }

        private void SetMaterialColor()
        {
            rendererComponent.material.color = this.theColor;
        }
    }
}
