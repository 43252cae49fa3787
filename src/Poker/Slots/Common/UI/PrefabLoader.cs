/*
 * Loads a prefab by name through AssetManager when the component starts. It instantiates the
 * prefab where this object, or objectToReplace, sits, optionally copying its local transform and
 * attaching it to a View, then destroys the placeholder objects. If the load yields no GameObject,
 * nothing is changed. OnDestroy removes this object's pending load handlers from the AssetManager
 * if that manager still exists.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI;

using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class PrefabLoader : Behavior
    {
        public string prefabName;
        public bool replaceGameObject = false;
        /// <summary>
        /// An explicit View to attach to. When null, the nearest View is searched for upward from
        /// the placeholder.
        /// </summary>
        public View view = null;
        
        /// <summary>
        /// Used only when replaceGameObject is true.
        /// </summary>
        public GameObject objectToReplace;
        
		// The following options only apply when replaceGameObject is true
		public bool copyTransform = true;
		/// <summary>
		/// copyTransform and setViewDepth are both read in OnPrefabLoaded whatever
		/// replaceGameObject is; without replacement they act on this object's transform.
		/// </summary>
		public bool setViewDepth = true;
        
		public virtual void Start()
		{
			BehaviorSingleton<AssetManager>.instance.Load<GameObject>(
				gameObject,
				prefabName,
				OnPrefabLoaded
			);
		}

		public void OnDestroy()
		{
			if (BehaviorSingleton<AssetManager>.IsInstanceValid())
			{
				BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(gameObject);
			}
		}

		/// <summary>
		/// If the loaded object is not a GameObject, or instantiation fails, it returns early and
		/// the placeholder is kept.
		/// </summary>
		protected virtual void OnPrefabLoaded(string path, UnityEngine.Object loadedObject)
		{
			GameObject prefab = loadedObject as GameObject;

			if (prefab == null)
			{
				return;
			}

			GameObject instance = Instantiate(prefab) as GameObject;
			
			if (instance == null)
			{
				return;
			}
			
			Transform placeHolder = (this.replaceGameObject == true) && (this.objectToReplace != null)
					? this.objectToReplace.transform
					: this.transform;

			Transform instanceTransform = instance.transform;

			// The instance is parented under the placeholder's parent first, so copying local
			// scale, rotation and position then places it exactly where the placeholder sits.
			instanceTransform.SetParentKeepLocalTransformation(placeHolder.parent);
			if (this.copyTransform == true)
			{
				instanceTransform.localScale = placeHolder.localScale;
				instanceTransform.localRotation = placeHolder.localRotation;
				instanceTransform.localPosition = placeHolder.localPosition;
			}

			if (setViewDepth == true)
			{
				View view = this.view ?? (FindViewInParent(placeHolder));

				if (view != null)
				{
					view.Attach(instance);
				}
			}

			// When replacing, both objectToReplace and this object are destroyed; after any
			// successful load this object is always destroyed.
			if ((this.replaceGameObject == true)
					&& (this.objectToReplace != null))
			{
				Destroy(this.objectToReplace);
			}

			Destroy(this.gameObject);
		}

		/// <summary>
		/// The walk includes origin itself, so a View on the placeholder wins over one on a parent.
		/// </summary>
		protected View FindViewInParent(Transform origin)
		{
			for (Transform checkParent = origin;
					checkParent != null;
					checkParent = checkParent.parent)
			{
				View view = checkParent.GetComponent<View>();

				if (view != null)
				{
					return view;
				}
			}

			return null;
		}
    }
}
