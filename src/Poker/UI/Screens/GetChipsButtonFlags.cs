/*
 * Sizes this object's BoxCollider to the assigned widget's width and height, with depth 1.
 */
using Wellezo.Casino.Unity;
using UnityEngine;

namespace Wellezo.Poker.UI.Screens
{
	[RequireComponent(typeof(BoxCollider))]
	public class GetChipsButtonFlags : Behavior
	{
		public UIWidget baseUiWidget;

		private void Start()
		{
			AssertTrue(this.baseUiWidget != null, "No Label has been assigned to this component", new object[0]);
			BoxCollider boxCollider = base.GetComponent<Collider>() as BoxCollider;
			boxCollider.size = new Vector3((float)this.baseUiWidget.width, (float)this.baseUiWidget.height, 1f);
			// The center sits half a width left of the widget; width 200 at local x 50 gives
			// center x -50.
			boxCollider.center = this.baseUiWidget.transform.localPosition - Vector3.right * (float)this.baseUiWidget.width * 0.5f;
		}
	}
}
