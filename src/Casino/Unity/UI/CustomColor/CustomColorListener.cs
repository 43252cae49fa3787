/*
 * Keeps a set of widgets tinted with the color CustomColorManager holds for one channel. Awake
 * subscribes a handler for the channel, and OnEnable applies the stored color or the default. Each
 * later change is either applied at once or blended over transitionTimeSeconds by a coroutine.
 */
using UnityEngine;
using System.Collections;
using Wellezo.Casino;

namespace Wellezo.Casino.Unity.UI.CustomColor
{
	public class CustomColorListener : Behavior
	{
		public UIWidget[] affectedWidgets;
		
		public string channel;
		
		public Color defaultColor;
		
		public float transitionTimeSeconds;
		public float secondsBetweenTransitionUpdates;
		
		private Color currentColor;
		
		private void Awake()
		{
			if(affectedWidgets.Length == 0 ||
			   string.IsNullOrEmpty(channel))
			{
				Log.instance.Error("CustomColorListener: No widgets to affect or no channel to listen to on gameObject={0}", gameObject.name);
				enabled = false;
				return;
			}
			
			CustomColorManager.instance.SubscribeToChannel(channel, 
				new CustomColorManager.ColorUpdated(HandleChannelUpdated));
		}
		
		/// <summary>
		/// Reading the stored color here picks up changes made while the component was disabled,
		/// since the manager stores a color before notifying.
		/// </summary>
		private void OnEnable()
		{
			this.currentColor = CustomColorManager.instance.GetChannelColor(channel, defaultColor);
			
			SetColorOfAffectedWidgets(this.currentColor);
		}
		
		private void OnDestroy()
		{
			// The CustomColorManager is a singleton, should never be null
			if(!string.IsNullOrEmpty(channel))
			{
				// A new delegate for the same method and target compares equal, so this removes
				// the one added in Awake.
				CustomColorManager.instance.UnsubscribeFromChannel(channel, 
																	new CustomColorManager.ColorUpdated(HandleChannelUpdated));
			}
		}
		
		private void SetColorOfAffectedWidgets(Color newColor)
		{
			foreach(UIWidget widget in affectedWidgets)
			{
				if(widget == null)
					continue;

				widget.color = newColor;
			}
		}
		
		private void HandleChannelUpdated(string channel, Color newColor)
		{
			// Stopping a running transition means the next one starts from the partly blended
			// currentColor.
			StopAllCoroutines();
			
			if(transitionTimeSeconds > 0)
			{
				StartCoroutine(TransitionColors(newColor));
			}
			else
			{
				currentColor = newColor;
				SetColorOfAffectedWidgets(currentColor);
			}
		}
		
		private IEnumerator TransitionColors(Color newColor)
		{
			Color oldColor = this.currentColor;
			
			float startTime = Time.timeSinceLevelLoad;
			float endTime = startTime + transitionTimeSeconds;
			float currentTime = startTime;
			
			while(currentTime < endTime)
			{
				// Fraction of the transition elapsed: a 2 s transition starting at 10.0 gives 0.25
				// at 10.5. The assignment after the loop lands exactly on the target.
				float t = (currentTime - startTime) / (endTime - startTime);
				
				currentColor = Color.Lerp(oldColor, newColor, t);
				SetColorOfAffectedWidgets(currentColor);
				
				yield return new WaitForSeconds(secondsBetweenTransitionUpdates);
				currentTime = Time.timeSinceLevelLoad;
			}
			
			currentColor = newColor;
			SetColorOfAffectedWidgets(currentColor);
			
			yield return null;
		}
	}
}
