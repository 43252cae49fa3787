using UnityEngine;

namespace Wellezo.Casino.UI
{
	/// <summary>
	/// Makes it so that Particle Systems can overlap and interact with UI
	/// (examples: UILabel, UISprite)
	/// </summary>
	[RequireComponent(typeof(ParticleSystem))]
	public class UIParticleSystem : UIWidget
	{
		/// <summary>
		/// How much you want to adjust the renderQueue of the particle system. 
		/// Example: if set to 1, the renderQueue of this particle system will be rendered after the previous widget/particle system.
		/// </summary>
		public int renderQueueNudge = 0;
		
		// Particle 
		private ParticleSystem particleSysComponent = null;
		private Renderer particleRenderer = null;
		
		/// <summary>
		/// Override to change the shader that is being used by the particle system's renderer.
		/// (public because in the UIDrawCall class, when we check to see if widgets can be in the same drawcall, 
		/// shaders between UIWidgets and UIParticleSystem need to match).
		/// </summary>
		public override Shader shader
		{
			get 
			{
				// Null in edit mode or without a material, so draw-call shader matching only
				// applies while playing.
				if (Application.isPlaying && particleRenderer != null && particleRenderer.sharedMaterial != null)
				{
					return particleRenderer.sharedMaterial.shader;
				}
				else
				{
					return null;
				}
			}
			set 
			{
				// Ignore, don't allow the UIDrawCall to set the shader on us.
			}
		}

		/// <summary>
		/// Do all caching of objects that will be used  
		/// </summary>
		protected override void Awake()
		{
			// Call Awake() on UIWidget
			base.Awake();
			
			// Cache our particle system component, display error and destroy this component if
			// there is no Particle System attached 
			particleSysComponent = GetComponent<ParticleSystem>();
			if (particleSysComponent == null)
			{
				Singleton<Log>.instance.Error("UIParticleSystem: No Particle System present on gameObject={0}.", gameObject.name);
				Destroy(this);
				return;
			}
			
			// Cache our particle renderer component
			particleRenderer = particleSysComponent.GetComponent<Renderer>();
		}
		
		/// <summary>
		/// Release any instantiated resources.
		/// </summary>
		private void OnDestroy()
		{
			// Materials are only created while playing, so there is nothing to release in edit
			// mode.
			if (Application.isPlaying == false)
			{
				return;
			}
			
			if (particleRenderer != null)
			{
				// Reading material gives this renderer its own copy, which would otherwise outlive
				// the component.
				if (particleRenderer.material != null)
				{
					Destroy(particleRenderer.material);
				}
			}
			
		}
		
		/// <summary>
		/// Gets called when UIDrawCall.UpdateRenderQueue() finishes setting
		/// the proper draw call material's renderQueue and updating meshRenderers.
		/// 
		/// Override this method and set the particle renderer's material renderqueue
		/// </summary>
		/// <param name="verts">Verts.</param>
		/// <param name="uvs">Uvs.</param>
		/// <param name="cols">Cols.</param>
		public override void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
		{
			if (Application.isPlaying == false || panel == null)
			{
				return;
			}
			
			// Initalized to panel's startingRenderQueue:
			int prevRenderQueue = panel.startingRenderQueue + renderQueueNudge;
			
			// If list of widgets attached to panel is empty, or we are the first in the list:
			if (panel.widgets == null || panel.widgets.Count == 1)
			{
				UpdateRenderQueue(prevRenderQueue);
			}
			else
			{
				// Get render queue of widget before us:
				foreach (UIWidget widget in panel.widgets) 
				{
					// We are the current widget, stop here:
					if (widget == this)
					{
						break;
					}
					// skip to the next widget if this one has no draw call (like a texture loading, shouldn't do this but just in case)
					if (widget == null || widget.drawCall == null) 
					{
						continue;
					}
					// Get the renderQueue of the widget before us (if not first):
					prevRenderQueue = widget.drawCall.renderQueue + renderQueueNudge;
				}
				UpdateRenderQueue(prevRenderQueue);
			}
		}
		
		/// <summary>
		/// Helper method to update the render queue.
		/// </summary>
		/// <param name="newRenderQueue">New render queue.</param>
		void UpdateRenderQueue(int newRenderQueue)
		{
			if (null != particleRenderer)
			{
				// Writes through material, giving this renderer its own copy so other users of the
				// shared material keep their queue.
				particleRenderer.material.renderQueue = newRenderQueue;
			}
		}
	}
}
