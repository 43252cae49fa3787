using System.Collections;

using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity;
using Wellezo.Casino.StateMachine;
using Wellezo.Poker.Slots.Common.UI.Popups;
using Wellezo.Poker.Slots.Common.Smartfox.Packets.Response;

using UnityEngine;

// This symbol holds a reference to its mask / fill sprite and animates that reveal before notifying the ReelSymbolContainer
// that the symbol is ready.  This allows the reveal animation to be different per-notification

namespace Wellezo.Poker.Slots.Common.UI
{
	/// <summary>
	/// Symbol whose visible height follows its sprite fill. It starts at minimumFillValue and grows
	/// to maximumFillValue when Expand is called.
	/// </summary>
	public class ExpandingSymbol : ReelSymbol
	{
		public float minimumFillValue = 0.5f;
		public float maximumFillValue = 1.0f;

		// Do not call constructors on behaviors.
		public ExpandingSymbol()
		{
		}

		public override Vector3 center
		{
			get { return this.internalCenter; }
		}

		public override float effectiveHeight
		{
			// With a fill of 0.5, a symbol of base height 200 reports 100.
			get { return base.effectiveHeight * this.sprite.fillAmount; }
		}

		protected override void Awake()
		{
			base.Awake();
			this.sprite.fillAmount = this.minimumFillValue;
			this.internalCenter = Vector3.up * (this.sprite.height * this.sprite.fillAmount / 2f);
		}
		
		private Vector3 internalCenter = Vector3.zero;

		public void Update()
		{
			// Recomputed every frame because the tween changes the fill. The center sits at half
			// the filled height, so height 200 with fill 0.5 gives y = 50.
			internalCenter = Vector3.up * (this.sprite.height * this.sprite.fillAmount / 2f);
		}

		public void Expand()
		{
			StartCoroutine("AnimateExpansion");
		}

		// Hack to iTween this on the prefab
		private IEnumerator AnimateExpansion()
		{
			yield return new WaitForSeconds(0.3f);

			// onupdate calls SetSpriteFill by name after a 0.3 s pause, bouncing from the current
			// fill to the maximum over 0.8 s.
			iTween.ValueTo(gameObject, iTween.Hash("from", this.sprite.fillAmount, "to", this.maximumFillValue, "islocal", true, "time", 0.8f, "onupdate", "SetSpriteFill", "onupdatetarget", gameObject, "easetype", iTween.EaseType.easeOutBounce));

			yield return new WaitForSeconds(0.8f);
		}

		private void SetSpriteFill(float value)
		{
			sprite.fillAmount = value;
		}
	}
}
