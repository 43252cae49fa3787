using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;
using Wellezo.Core.Util;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity;
using UnityEngine.Events;


namespace Wellezo.Casino.UI.Vfx
{
	[System.Serializable]
	public class VfxVisualFx
	{
		[RequireField]
		public string vfxName;//Name used to Spawn VFX!
		[RequireField]
		public GameObject vfxPrefab;//Prefab to load in Pool Manager
		[RequireField]
		public GameObject vfxSpawnParent;//Parent Game Object of the VFX!
		[HeaderAttribute("*** If VFX is not Parented, ExecuteFunctions will not work! ***")]
		public bool parentVFX = true;//Determines Weather VFX is parented and destroyed on a timer, or passed to PoolManager for recycling!
		public bool spawnOnEnable;//Added to allow a VFX Prefab to be spawned and attached the object on enable!
		public float vfxLifetime;//VFX Lifetime/Duration ... Only used if the VFX is Parented!!!!!!!!
		public bool inheritParentRotation;//Determines weather the VFX should be inheriting the vfxSpawnParent's rotation!!! Ideal for Fireballs, Projectiles, and travelling effects!!! Only works if the VFX is Parented!!!!!!!!
		public bool instanceVfxMaterial = true;//Use a unique material from SharedMaterial of the sprite renderer of the VFX pack
		[Space(5), HeaderAttribute("*** If Use Dynamic Render Queue is checked, it will overwrite VFX Render Queue! ***"), SpaceAttribute(5)]
		public int vfxRenderQueue;//Set the VFX Render Queue on top, middle or at the bottom of the VFX calculation!
		public bool useDynamicRenderQueue = false;//Set the VFX Render Queue based on the dynamically generated UI Panel List!
		public UIPanel renderQueueUIPanel;//Set a specific UI Panel ( Ideal for fixed VFX Systems )! If left null, the VFX will seek the 3d render queue!!!!!!!!
		public bool renderQueueStartFromBottom;//Starts Calculating the Render Queue from the Bootom of the UI Panel List! If false, it will start Calculating from the Top of the List!!!!!!!!
		public int renderQueueOffset;//determines where in the UI Hierarchy List the VFX should be!
		[Space(5), HeaderAttribute("*** Execute a function at the beginig and/or end of VfxLifetime! ***"), SpaceAttribute(5)]
		public List<VfxExecuteFunction> executeFunctionsFromStart;//Stores a List of Fuctions to to Execute at the begining of the Vfxlifetime!
		[Space(10)]
		public List<VfxExecuteFunction> executeFunctionsFromEnd;//Stores a List of Fuctions to to Execute at the end of the Vfxlifetime!
		[HideInInspector]//DO NOT TOUCH!!!! Keeps track of the vfx parented to the object when it is enabled!
		public GameObject onEnableVfxPrefab;

		[HideInInspector]//DO NOT TOUCH!!!! Keeps track of the corutine for the vfx prefab!
		public Coroutine vfxCorutine;
	}

	[System.Serializable]
	public class VfxExecuteFunction
	{
		[SerializeField]
		public UnityEvent runEvent;//Function that needs to be invoked!
		[SerializeField]
		public float extraDelay;//Time the function should wait before executing ( Can be used a standalone or added to Wait Lifetime! )
	}

	[System.Serializable]
	public class VfxMasterAudioGroup
	{
		[RequireField]
		public string vfxMasterAudioName;//Name of the vfxGroup for MasterAudio
		[RequireField]
		public string masterAudioGroupName;
		public bool playOnEnable;
	}

	/// <summary>
	/// Spawns pooled effect prefabs by name, recycles them by timer or on request, and plays Master
	/// Audio groups by name. Entries with an empty name are reached only by the empty-name calls.
	/// </summary>
	public class VfxHandler : Behavior
	{
		[SerializeField]
		private List<VfxVisualFx> visualFxs;
		[SerializeField]
		private List<VfxMasterAudioGroup> masterAudioGroups;
		//Keeps track of persistent effects.
		private List<GameObject> persistentFxs = new List<GameObject>();
		/// <summary>
		/// Parallel to persistentFxs: index i holds the definition that instance i came from.
		/// Always add, remove and clear both lists together.
		/// </summary>
		private List<VfxVisualFx> persistentFxHandler = new List<VfxVisualFx>();

		#region FX Handler

		/// <summary>
		/// Call in Trigger or from external FX Controller Scripts to Spawn Vfx Prefabs!
		/// </summary>	
		/// <param name="effectName">If effect Name is left empty, it will spawn all persistent effects!</param>
		public void HandleSpawnFxEvent(string effectName = "")
		{
			// An empty name spawns only definitions whose own vfxName is empty, not every
			// definition.
			if (string.IsNullOrEmpty(effectName))
			{
				SpawnAllNullStringVfx();
			}
			else
			{
				// The first definition with an exactly matching name wins, so later duplicates
				// never spawn by name.
				VfxVisualFx effectObject = visualFxs.Find(obj => obj.vfxName == effectName);
				if (effectObject == null)
				{
					Singleton<Log>.instance.Error("Failed to spawn effect with visual fx name {0} on {1}. Fx definition not found on in fx list on FxHandler", effectName, gameObject.name);
					return;
				}

				GetVfxFromPrefabPool(effectObject);
			}
		}

		private void SpawnAllNullStringVfx()
		{
			foreach (VfxVisualFx vfx in visualFxs)
			{
				if(string.IsNullOrEmpty(vfx.vfxName))
				{
					GetVfxFromPrefabPool(vfx);
				}
			}
		}

		private void GetVfxFromPrefabPool(VfxVisualFx visualFx)
		{
			// The instance arrives in a callback, so everything below runs whenever the pool
			// delivers it. Tracking for spawnOnEnable is set before the null check, so a failed
			// spawn stores null and cleanup skips it.
			PrefabPoolManager.instance.RequestInstance(this, visualFx.vfxPrefab.name, visualFx.vfxSpawnParent.transform, delegate(GameObject pooledVFX) {
				GameObject fxInstance = pooledVFX;

				//Spawn the Vfx prefab under vfxSpawnParent at the position they are prefabbed if it is parented to the script or inject it to persistent array!!!
				if(visualFx.spawnOnEnable)
				{
					visualFx.onEnableVfxPrefab = fxInstance;
				}

				if (fxInstance == null)
				{
					Singleton<Log>.instance.Error ("Failed to instantiate vfx prefab with name=\"{0}\"", visualFx.vfxPrefab.name);
					return;
				}

				//instance the material if needed
				Renderer[] fxRenderers = fxInstance.GetComponentsInChildren<Renderer>();
				// With instanceVfxMaterial, each renderer gets its own material copy. Otherwise
				// the shared material changes, affecting every renderer that uses it.
				foreach (Renderer renderer in fxRenderers)
				{
					if(visualFx.instanceVfxMaterial)
						renderer.material.renderQueue = visualFx.vfxRenderQueue;
					else
						renderer.sharedMaterial.renderQueue = visualFx.vfxRenderQueue;
				}

				//Unparent if needed!
				if(!visualFx.parentVFX)
					fxInstance.transform.parent = null;

				// Identity local rotation makes a parented instance follow the spawn parent's
				// rotation. On an unparented instance it means identity world rotation.
				if(visualFx.inheritParentRotation)
					fxInstance.transform.localRotation = Quaternion.identity;

				//Start the timer to recycle the vfx prefab or inject it into a persistent VFX list for recycling!
				if(visualFx.vfxLifetime > 0)
				{
					// Parented instances are timed by a coroutine on this handler, which also runs
					// the start and end functions. Unparented ones are timed by a VfxRecycler on
					// the instance itself.
					if(visualFx.parentVFX)
					{
						visualFx.vfxCorutine = StartCoroutine(WaitAndRecycle(fxInstance, visualFx.vfxLifetime, visualFx));
					}
					else if(!visualFx.parentVFX && fxInstance.GetComponent<VfxRecycler>() == null)
					{
						// Inactive while the recycler is added, so its OnEnable starts the timer
						// only after Initialize sets the lifetime. An instance that already
						// carries a recycler keeps its earlier lifetime.
						fxInstance.SetActive(false);
						VfxRecycler vfxRecycler = fxInstance.AddComponent<VfxRecycler>();
						vfxRecycler.Initialize(fxInstance, visualFx.vfxLifetime);
						fxInstance.SetActive(true);
					}
				}
				else
				{
					// A lifetime of zero or less keeps the instance until it is recycled by name
					// or with all persistent effects.
					persistentFxs.Add(fxInstance);
					persistentFxHandler.Add(visualFx);
				}
			});
		}

		/// <summary>
		/// Start functions are scheduled at once, each after its own extraDelay. End functions are
		/// scheduled after the recycle, so their delay counts from the end of waitTime. Example:
		/// lifetime 2 and end delay 0.5 runs at 2.5 s.
		/// </summary>
		private IEnumerator WaitAndRecycle(GameObject fxInstance, float waitTime, VfxVisualFx visualFx)
		{
			if (visualFx.executeFunctionsFromStart != null)
			{
				foreach(VfxExecuteFunction ef in visualFx.executeFunctionsFromStart)
				{
					StartCoroutine(AddExtraTimeUntilExecuteFunction(ef, ef.extraDelay));
				}
			}

			yield return new WaitForSeconds(waitTime);
			// Skips recycling if the instance was destroyed during the wait.
			if(fxInstance != null)
			{
				PrefabPoolManager.instance.Recycle(fxInstance);
			}

			if (visualFx.executeFunctionsFromEnd != null)
			{
				foreach(VfxExecuteFunction ef in visualFx.executeFunctionsFromEnd)
				{
					StartCoroutine(AddExtraTimeUntilExecuteFunction(ef, ef.extraDelay));
				}
			}
		}

		private IEnumerator AddExtraTimeUntilExecuteFunction(VfxExecuteFunction ef, float waitTime)
		{
			yield return new WaitForSeconds(waitTime);

			ef.runEvent.Invoke();
		}

		#endregion

		#region Active Fx Handler

		/// <summary>
		/// Call this Function in the Specific visun action you need to dispose/recycle the Visual effect into the PoolManager!
		/// These actions include Shake, Move, Rotate, and others!
		/// </summary>
		/// <param name="persistentFxHandlerName">Name of the persistent visual fx to recycle</param>
		public void RecycleVFXPrefab(string persistentFxHandlerName)
		{
			// Walking backwards lets RemoveAt run without shifting entries not yet visited. Every
			// instance with the given name is recycled.
			for (int index = persistentFxHandler.Count - 1; index >= 0; index--)
			{
				VfxVisualFx fxHandler = persistentFxHandler[index];
				if(fxHandler.vfxName == persistentFxHandlerName)
				{
					PrefabPoolManager.instance.Recycle(persistentFxs[index]);
					persistentFxs.RemoveAt(index);
					persistentFxHandler.RemoveAt(index);
				}
				else
				{
					Singleton<Log>.instance.Error("Failed to find visual fx name {0}. Fx definition not found in fx list on FxHandler", fxHandler.vfxName);
				}
			}
		}

		/// <summary>
		/// Recycles ALL PERSISTENT Visual fx class
		/// </summary>
		public void RecycleAllPersistentVFXPrefabs()
		{
			foreach(GameObject go in persistentFxs)
			{
				PrefabPoolManager.instance.Recycle(go);
			}

			// Both lists are cleared together so the indexes stay paired.
			persistentFxs.Clear();
			persistentFxHandler.Clear();
		}

		/// <summary>
		/// Pause or resumed emission of all particle systems found in the GameObject and its child GameObjects!
		/// </summary>
		/// <param name="persistentFxHandlerName">If the name is empty, all particles of every effect's particle emission script will be disabled/enabled on the gameobject and its childs </param>
		/// <param name="enable">Enable/Disable Emission</param>
		public void DisableEnablePersistentVFXEmitters(string persistentFxHandlerName, bool enable)
		{
			for (int index = 0; index < persistentFxHandler.Count; index++)
			{
				VfxVisualFx fxHandler = persistentFxHandler[index];
				GameObject go = persistentFxs[index];
				{
					if(fxHandler.vfxName == persistentFxHandlerName)
					{
						ParticleSystem[] particleSystems = go.GetComponentsInChildren<ParticleSystem>();

						foreach(ParticleSystem particles in particleSystems)
						{
							// Only new emission is switched; particles already alive play out.
							ParticleSystem.EmissionModule em = particles.emission;
							em.enabled = enable;
						}
					}
					else
					{
						Singleton<Log>.instance.Warning("Failed to find visual fx name {0}. Fx definition not found in fx list on FxHandler", fxHandler.vfxName);
						continue;
					}
				}
			}
		}

		#endregion

		#region Audio

		/// <summary>
		/// Call in Trigger or from external FX Controller Scripts to Play Master Audio Event!
		/// </summary>	
		/// <param name="effectName">If effect Name is left empty, it will play all persistent effects!</param>
		public void HandlePlayAudioEvent(string effectName = "")
		{
			if (string.IsNullOrEmpty(effectName))
			{
				// An empty name plays only groups whose vfxMasterAudioName is empty.
				PlayAllNullAudioEvents();
			}
			else
			{
				PlaySound(effectName);
			}
		}

		private void PlayAllNullAudioEvents()
		{
			foreach (VfxMasterAudioGroup vfx in masterAudioGroups)
			{
				if(string.IsNullOrEmpty(vfx.vfxMasterAudioName))
				{
					MasterAudio.PlaySoundAndForget(vfx.masterAudioGroupName);
				}
			}
		}

		private void PlaySound(string effectName)
		{
			// A missing name logs a warning, not an error as for visual effects.
			VfxMasterAudioGroup masterAudioGroup = masterAudioGroups.Find(obj => obj.vfxMasterAudioName == effectName);
			if (masterAudioGroup == null)
			{
				Singleton<Log>.instance.Warning("Failed to spawn audio with AudioClip name {0} on {1}. AudioClip definition not found in AudioClips list on FxHandler", effectName, gameObject.name);
				return;
			}

			MasterAudio.PlaySoundAndForget(masterAudioGroup.masterAudioGroupName);
		}

		#endregion

		#region Dynamic Render Queue Handler

		/// <summary>
		/// The dynamic queue is computed once here and overwrites vfxRenderQueue, so later panel
		/// changes are not picked up. Example: panel start 3000, 4 draw calls, offset 0: from
		/// bottom 3000, from top 3000 + 4 + 0 - 1 = 3003.
		/// </summary>
		private void Awake()
		{
			if(visualFxs != null)
			{
				foreach(VfxVisualFx vfx in visualFxs)
				{
					//Set the VFX RenderQueue Dynamically on top, middle or bottom of the list based on the UI hierarchy list !
					if(vfx.useDynamicRenderQueue)
					{
						if(vfx.renderQueueUIPanel == null)
						{
							// Searches from the spawn parent, limited to this object's layer.
							vfx.renderQueueUIPanel = UIPanel.Find(vfx.vfxSpawnParent.transform, false, gameObject.layer);

							if(vfx.renderQueueUIPanel == null)
							{
								Singleton<Log>.instance.Warning("Could not find a UIPanel for VfxHanler on {0}.", gameObject.name);
								return;
							}
						}

						vfx.vfxRenderQueue = vfx.renderQueueUIPanel.startingRenderQueue + ((vfx.renderQueueStartFromBottom) ? vfx.renderQueueOffset
						: vfx.renderQueueUIPanel.drawCalls.Count + vfx.renderQueueOffset - 1);
					}
				}
			}
		}

		#endregion OnActive

		#region OnEnable

		private void OnEnable()
		{
			//Spawn the Vfx prefab under vfxSpawnParent at the position they are prefabbed if it is parented to the script or inject it to persistent array!!!
			if(visualFxs != null)
			{
				foreach(VfxVisualFx vfx in visualFxs)
				{
					if(vfx.spawnOnEnable)
					{
						GetVfxFromPrefabPool(vfx);
					}
				}
			}

			//Play all master audio effects "Play On Wake"
			if(masterAudioGroups != null)
			{
				foreach(VfxMasterAudioGroup vfx in masterAudioGroups)
				{
					// Needs a non-empty group name. vfxMasterAudioName is not consulted here.
					if(vfx.playOnEnable && !string.IsNullOrEmpty(vfx.masterAudioGroupName))
					{
						MasterAudio.PlaySoundAndForget(vfx.masterAudioGroupName);
					}
				}
			}
		}

		#endregion

		private void OnDisable()
		{
			CleanupOnEnableVFX();
		}

		private void CleanupOnEnableVFX()
		{
			foreach(VfxVisualFx vfx in visualFxs)
			{
				if(vfx.spawnOnEnable && vfx.onEnableVfxPrefab != null)
				{
					// Stopping the timer first keeps the coroutine from recycling the same
					// instance again after the pool reuses it.
					if(vfx.vfxCorutine != null)
						StopCoroutine(vfx.vfxCorutine);

					int persistentIndex = persistentFxs.IndexOf(vfx.onEnableVfxPrefab);
					if(persistentIndex >= 0)
					{
						persistentFxs.RemoveAt(persistentIndex);
						persistentFxHandler.RemoveAt(persistentIndex);
					}

					PrefabPoolManager.instance.Recycle(vfx.onEnableVfxPrefab);
				}
			}
		}
	}
}
