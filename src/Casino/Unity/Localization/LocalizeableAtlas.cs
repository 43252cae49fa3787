/*
 * Swaps the target atlas's replacement for a prefab named per locale, loaded through AssetManager.
 * A locale with no entry leaves the current atlas untouched.
 */
using UnityEngine;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.Localization
{
    public class LocalizeableAtlas : LocalizeableResource
    {
        public UIAtlas targetAtlas;

        protected override void UpdateResource(string locale)
        {
            string atlasName = GetResource(locale);

            if(atlasName != null)
            {
		        // Passing gameObject as the requester lets the base class's OnDestroy remove this
		        // load callback.
		        AssetManager.instance.Load<GameObject>(gameObject, atlasName, delegate(string name, Object loadedObject) {
		            GameObject atlasPrefab = loadedObject as GameObject;

			        //load delayed, attatch on next frame (pattern so we match previous behavior for transition states)
			        CasinoUtility.InvokeOnNextFrame(this, delegate() {
                    	if (atlasPrefab != null)
                    	{
                    	    // Points the target atlas at the loaded UIAtlas rather than replacing
                    	    // the target itself.
                    	    targetAtlas.replacement = atlasPrefab.GetComponent<UIAtlas>();
                    	}
                    	else
                    	{
                    	    Log.instance.Error("Tried to load atlas from {0} but it could not be found", atlasName);
                    	}
			        });
		        });
	        }
        }
    }
}
