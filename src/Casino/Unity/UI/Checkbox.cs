/*
 * Widens a box collider so a checkbox sprite lying outside its bounds becomes clickable.
 */
using System;
using UnityEngine;
using Wellezo.Casino;

namespace Wellezo.Casino.Unity.UI
{
	public class Checkbox : Behavior
	{
		public BoxCollider boxCollider;
		public UISprite checkbox;

		public void Awake()
		{
			Behavior.AssertTrue( null != this.boxCollider, "this.boxCollider is null", "checkbox");
			Behavior.AssertTrue( null != this.checkbox, "this.checkbox is null", "checkbox");
		}
		
		public void Start()
		{
			if( this.boxCollider.bounds.Contains( this.checkbox.transform.position )) { return; }
			
			// The collider grows along x by the straight-line distance between the local
			// positions. A sprite 30 right and 40 up adds 50.
			Vector3 delta = this.checkbox.transform.localPosition - this.boxCollider.transform.localPosition;
			Vector3 size = this.boxCollider.size;
			size.x += delta.magnitude;
			this.boxCollider.size = size;
		}
	}
}
