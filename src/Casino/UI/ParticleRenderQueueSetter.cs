using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Config;

namespace Wellezo.Casino.UI
{
    /// <summary>
    /// A generic script tht will modify the render queue of emmisive materials when added to particle systems.
    /// </summary>
    public class ParticleRenderQueueSetter : Behavior
    {
        // Toggle to set the render queue order on this objects renderer material.
        public bool renderQueueOrder = false;

        // Toggle to set the particle render sorting order.
        [HideInInspector]
        public bool renderQueueSort = false;

        // Particle system component reference.
        private ParticleSystem particleSysComponent = null;

        // Renderer component reference
        private Renderer particleRenderer = null;

        private int storedRenderQueueValue = 0;

        // Render queue value.
        public int renderQueueValue = 3000;

        // Sorting order applied to the particle system renderer.
        [HideInInspector]
        public int renderSortingOrder = 2;

        // The sorting layer name for the particle system renderer.
        public string renderSortingLayerName = "foreground";

        /// <summary>
        /// Attempts to get references to the renderer and particle system components.
        /// </summary>
        public void Awake()
        {
            // Ensure the particle system component is valid.
            this.particleSysComponent = this.GetComponent<ParticleSystem>();

            // If it's valid try to get a renderer.
            if (null != this.particleSysComponent)
            {
                this.particleRenderer = this.particleSysComponent.GetComponent<Renderer>();
            }

            // Applied once here; changing the fields later has no effect.
            this.AdjustRenderQueue();
        }

        /// <summary>
        /// Without a ParticleSystem on this object, this only logs an error and changes nothing.
        /// </summary>
        private void AdjustRenderQueue()
        {
            if (this.particleSysComponent == null)
            {
                Log.instance.Error("ParticleRenderQueueSetter has an invalid particle system component reference, cannot adjust render queue");

                return;
            }

            // The sorting change needs both the remote lever and renderQueueSort; the lever is
            // treated as off when it is not set.
            bool enableRXChange = CasinoApp.instance.levers.Get<bool>("feature.UnifiedClient.enableQueueSort", false);

            // If the sorting order change is enabled.
            if (enableRXChange && this.renderQueueSort && this.particleRenderer != null)
            {
                // Adjust the sorting order of the particle system.
                this.particleRenderer.sortingOrder = renderSortingOrder;
                // The name must match a sorting layer defined in the project.
                this.particleRenderer.sortingLayerName = renderSortingLayerName;
            }

            // If render order is enabled and there's a valid renderer to modify.
            if (renderQueueOrder == true && this.particleRenderer != null && this.particleRenderer.material != null)
            {
                // Apply the configured render queue value to the material.
                this.particleRenderer.material.renderQueue = renderQueueValue;
            }
        }

        private void OnDestroy()
        {
            //also destroy the material object in the renderer instance
            if (null != particleRenderer)
            {
                // That per-renderer copy is not released together with the renderer, so it is
                // destroyed here.
                Destroy(this.particleRenderer.material);
            }
        }
    }
}
