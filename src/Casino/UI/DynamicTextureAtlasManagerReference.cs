using UnityEngine;
using Wellezo.Casino.Unity;

/// <summary>
/// This class is responsible to dynamically set the texture to the uitexture.
/// </summary>
namespace Wellezo.Casino.UI
{
    /// <summary>
    /// Holds one reference on the named atlas manager while this object lives, and shows that
    /// manager's atlas texture on a UITexture on the same object if there is one.
    /// </summary>
    public class DynamicTextureAtlasManagerReference : Wellezo.Casino.Unity.Behavior
    {
        [SerializeField]
        private string managedAtlasName;

        // Use this for initialization
        private void Start()
        {
            AssertTrue(!string.IsNullOrEmpty(this.managedAtlasName), "managedAtlasName is not set");

            DynamicTextureAtlasManager atlasManager = DynamicTextureAtlasManager.GetAtlasManager(this.managedAtlasName);

            if (atlasManager != null)
            {
                // increment the manager's reference by one
                atlasManager.AddManagerReference();
            }

            UITexture tex = GetComponent<UITexture>();
            if (tex != null && atlasManager != null)
            {
                tex.mainTexture = atlasManager.GetAtlasTexture();
            }
        }

        /// <summary>
        /// The manager is looked up again by name rather than cached from Start; a null lookup
        /// releases nothing.
        /// </summary>
        private void OnDestroy()
        {
            DynamicTextureAtlasManager atlasManager = DynamicTextureAtlasManager.GetAtlasManager(this.managedAtlasName);

            if (atlasManager != null)
            {
                // decrement the manager's reference by one
                atlasManager.RemoveManagerReference();
            }
        }
    }
}
