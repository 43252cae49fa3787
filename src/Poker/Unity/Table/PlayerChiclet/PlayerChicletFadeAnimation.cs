using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Poker;
using Wellezo.Casino.Utility;

#if CASINO_LOG
using Log = Wellezo.Casino.Log;
#endif

namespace Wellezo.Poker.Unity.Table.PlayerChiclet
{
	public class PlayerChicletFadeAnimation : Behavior
	{
		[SerializeField]
		private float fadeOutDuration = 1f;
		[SerializeField]
		private float fadeInDuration = 0.0f;
		[SerializeField]
		private Color startingColor;
		[SerializeField]
		private Color finalColor;
		[SerializeField]
		private List<UIWidget> affectedWidgets = new List<UIWidget>();

		private List<Color> originalColors = new List<Color>();
		private bool isFadeOutStarted = false;

		private void Awake()
		{
			AssertTrue(affectedWidgets != null && affectedWidgets.Count > 0, 
					   string.Format("No items have been set to be animated at {0}", gameObject.name));
			
			if (startingColor == finalColor)
			{
				Singleton<Log>.instance.Warning("There is no difference between the colors provided at {0}", gameObject.name);
			}
		}
		
		private void RecordOriginalColor()
		{
			for (int i = 0; i < affectedWidgets.Count; i++)
			{
				UIWidget currentWidget = affectedWidgets[i];
				Color originalColor = Color.black;
				
				if (currentWidget != null)
				{
					originalColor = currentWidget.color;
				}
				
				if (i < originalColors.Count)
				{
					originalColors[i] = originalColor;
				}
				else
				{
					originalColors.Add(originalColor);
				}
			}
		}
		
		public virtual void PlayChicletFadeOutAnimation()
		{
			if (isFadeOutStarted)
			{
				return;
			}
			
			isFadeOutStarted = true;

			RecordOriginalColor();

			if (!gameObject.activeInHierarchy)
			{
				SetColorOfAffectedWidgets(finalColor);
				return;
			}
			
			StopAllCoroutines();
			StartCoroutine(AnimateColor(startingColor, finalColor, fadeOutDuration));
		}
		
		public virtual void PlayChicletFadeInAnimation()
		{
			if (!isFadeOutStarted)
			{
				return;
			}
			
			isFadeOutStarted = false;
			
			if (!gameObject.activeInHierarchy)
			{
				SetColorOfAffectedWidgets(startingColor);
				return;
			}
			
			StopAllCoroutines();
			StartCoroutine(AnimateColor(finalColor, startingColor, fadeInDuration));
		}

		private IEnumerator AnimateColor(Color startColor, Color finalColor, float animationDuration)
		{
			if (animationDuration <= float.Epsilon)
			{
				SetColorOfAffectedWidgets(finalColor);
				yield break;
			}

			float alpha = 0;
			float delta = Time.deltaTime / animationDuration;
			
			while (alpha < 1.0f)
			{
				alpha = Mathf.Clamp01(alpha + delta);
				Color currentColor = Color.Lerp(startColor, finalColor, alpha);
				
				SetColorOfAffectedWidgets(currentColor);

				yield return new WaitForEndOfFrame();
			}
			
			SetColorOfAffectedWidgets(finalColor);
		}
		
		private void SetColorOfAffectedWidgets(Color newColor)
		{
			for (int i = 0, endIndex = Mathf.Min(affectedWidgets.Count, originalColors.Count); i < endIndex; i++)
			{
				UIWidget currentWidget = affectedWidgets[i];
				Color originalColor = originalColors[i];
				
				if (currentWidget != null)
				{
					currentWidget.color = originalColor.BlendMultiply( newColor );
				}
			}
		}
	}
}
