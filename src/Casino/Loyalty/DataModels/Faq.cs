/*
 * Holds one loyalty FAQ entry: a title, a body, and a sprite and atlas name, each read as a string
 * with String.Empty as its fallback.
 */
using System;
using Wellezo.Core.Util;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Loyalty.DataModels
{
	public class Faq
	{
		public string headerText { get; private set; }
		public string bodyText { get; private set; }
		public string assetSprite { get; private set; }
		public string assetAtlas { get; private set; }

		public const string HeaderKey = "title";
		public const string BodyKey = "body";
		public const string AssetSpriteKey = "assetSprite";
		public const string AssetAtlasKey = "assetAtlas";

		public Faq (CheckableDictionary faqData)
		{
			// A null dictionary is logged and yields an entry whose four strings are all empty, so
			// display code gets a usable object instead of an exception.
			if(faqData == null)
			{
				Log.instance.Error("Null FAQData while trying to initialize a new instance of Faq.");
				this.SetDefaultValues();
				return;
			}

			this.headerText = faqData.GetString(HeaderKey, String.Empty);
			this.bodyText = faqData.GetString(BodyKey, String.Empty);
			this.assetSprite = faqData.GetString(AssetSpriteKey, String.Empty);
			this.assetAtlas = faqData.GetString(AssetAtlasKey, String.Empty);
		}

		private void SetDefaultValues()
		{
			this.headerText = String.Empty;
			this.bodyText = String.Empty;
			this.assetSprite = String.Empty;
			this.assetAtlas = String.Empty;
		}
	}
}
