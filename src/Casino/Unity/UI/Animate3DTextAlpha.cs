/*
 * Keeps a TextMesh's color alpha equal to the serialized alpha field, reapplying it at the end of
 * every frame while the component is enabled and stopping when it is disabled.
 */
using System;
using UnityEngine;
using System.Collections;

namespace Wellezo.Casino.Unity.UI
{
	/// <summary>
	/// Animates the alpha of a 3D text node.
	/// </summary>
	[RequireComponent(typeof(TextMesh))]
	public class Animate3DTextAlpha : Behavior
	{
		[RequireField]
		[SerializeField]
		private TextMesh textMesh;
		
		[Range(0f, 1f)]
		[SerializeField]
		private float alpha;
		
		private void Awake()
		{
			if(textMesh == null)  
			{
				// A TextMesh left unassigned in the inspector is taken from the same GameObject.
				textMesh = GetComponent<TextMesh>();
			}
			
			if(textMesh == null)
			{
                // Disabling here means the per-frame alpha loop is never started.
                enabled = false;
				Log.instance.Error("Animate3DText.Awake: missing TextMesh component! Disabling current component");
			}
		}
		
		private void UpdateAlpha (float newAlpha)
		{
			var textColor = this.textMesh.color;
			textColor.a = Mathf.Clamp01(newAlpha);
			
			this.textMesh.color = textColor;
		}
		
		private void OnEnable ()
		{
			StartCoroutine(UpdateAlpha ());
		}
		
		private void OnDisable ()
		{
			StopAllCoroutines();
		}
		
		private IEnumerator UpdateAlpha()
		{
			while (true)
			{
				UpdateAlpha(alpha);
				
				yield return new WaitForEndOfFrame();	
			}
		}

	}
}
