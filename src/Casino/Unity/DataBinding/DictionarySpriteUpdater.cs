/*
 * Sets a UISprite's atlas and sprite name from two dictionary values and falls back to the
 * sprite's authored atlas and name. Awake records those authored values and clears the sprite.
 * Each update clears it again. It then restores the defaults when the atlas value is missing, the
 * name is empty, or the atlas lacks that sprite; otherwise it applies the new pair.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.DataBinding
{
	public class DictionarySpriteUpdater : Behavior, IDictionaryDataBindingUpdater
	{
        public UISprite sprite;
        public string atlasDictionaryKey;
        public string spriteDictionaryKey;
		private UIAtlas defaultAtlas = null;
		private string defaultSprite = null;

		#region MonoBehaviour overrides
        public void Awake()
        {
            AssertTrue(null != sprite, "this.sprite was null", "image", "sprite");
            AssertTrue(!string.IsNullOrEmpty(atlasDictionaryKey), "this.atlasDictionaryKey was null", "image", "sprite");
            AssertTrue(!string.IsNullOrEmpty(spriteDictionaryKey), "this.spriteDictionaryKey was null", "image", "sprite");

			// These recorded values are restored in each of the three failure branches of
			// UpdateFromDictionary.
			defaultAtlas = sprite.atlas;
			defaultSprite = sprite.spriteName;
            sprite.atlas = null;
            sprite.spriteName = null;
        }

        public void OnDestroy()
		{
			if (Wellezo.Casino.Unity.Assets.AssetManager.IsInstanceValid())
			{
				// Handlers are removed only while the manager instance is valid.
				Wellezo.Casino.Unity.Assets.AssetManager.instance.RemoveRequestHandlersForObject(gameObject);
			}
        }
        #endregion

		#region IDictionaryDataBindingUpdater implementation
		public void UpdateFromDictionary(Wellezo.Casino.Utility.CheckableDictionary dictionary)
        {
            sprite.atlas = null;
            sprite.spriteName = null;

            // The atlas value must be a UIAtlas object. A value of any other type makes the cast
            // yield null and takes the default path.
            var atlas = dictionary.GetObject(atlasDictionaryKey) as UIAtlas;
            var spriteName = dictionary.GetString(spriteDictionaryKey, string.Empty);

            if (atlas == null)
            {
                Log.instance.Warning("DictionarySpriteUpdater - Atlas is empty");
				sprite.atlas = defaultAtlas;
				sprite.spriteName = defaultSprite;
                return;
            }

            if (string.IsNullOrEmpty(spriteName))
            {
                Log.instance.Warning("DictionarySpriteUpdater - SpriteName is empty");
				sprite.atlas = defaultAtlas;
				sprite.spriteName = defaultSprite;
                return;
            }

            // A name missing from the atlas's sprite list is rejected. For example, "chip" against
            // an atlas holding only "card" restores the defaults.
            if (!atlas.GetListOfSprites().Contains(spriteName))
            {
                Log.instance.Error("Sprite={0} is not in Atlas={1}", spriteName, atlas.name);
				sprite.atlas = defaultAtlas;
				sprite.spriteName = defaultSprite;
                return;
            }

            sprite.atlas = atlas;
            sprite.spriteName = spriteName;
        }
		#endregion
	}
}
