using UnityEngine;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Casino.Unity.Localization
{
    /// <summary>
    /// Sets the target sprite's name straight away from the locale table. A locale without an entry
    /// leaves the sprite unchanged.
    /// </summary>
    public class LocalizeableSprite : LocalizeableResource
    {
		public UISprite targetSprite;
		
		protected override void UpdateResource(string locale)
		{
			string spriteName = GetResource(locale);

			if(spriteName != null)
			{
				targetSprite.spriteName = spriteName;
			}
		}
	}

}
