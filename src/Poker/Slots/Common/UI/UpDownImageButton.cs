using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Slots.Common.UI
{
	/// <summary>
	/// A Shere image button that swaps out images when it is pressed and released.  This is
	/// to replicate the up and down states HUD images.
	/// </summary>
	public class UpDownImageButton : Behavior
	{
		public UISprite sprite;
		
		public string upSpriteName;
		public string downSpriteName;
		

		private void Start()
		{
			// Begins in the up image whatever the sprite showed in the editor.
			sprite.spriteName = upSpriteName;
		}
		
		private void OnPress(bool pressed)
		{
			if (pressed)
				sprite.spriteName = downSpriteName;
			else
				sprite.spriteName = upSpriteName;
		}
	}
}
