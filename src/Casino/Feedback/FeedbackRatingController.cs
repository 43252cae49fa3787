/*
 * Turns a press on one of a row of rating buttons into a 1-based rating, lights that many
 * foreground sprites, and passes the rating to the feedback popup.
 */
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Unity;
using Wellezo.Poker.UI;
using Wellezo.Poker.UI.Popups;

namespace Wellezo.Casino.Feedback
{
	public class FeedbackRatingController : Behavior
	{
		[RequireField] public BaseFeedbackPopup feedbackPopup;
		
		public UIButton[]  orderedRatingElements;
		public UISprite[]  orderedForegroundSprites;
		
		/// <summary>
		/// -1 means nothing is chosen yet, which leaves every sprite off.
		/// </summary>
		private int ratingValue = -1;
		
		public void OnElementPress(string elementName)
		{	
			// find the element whose name matches the input name
			for (int i = 0; i < orderedRatingElements.Length; ++i)
			{
				if (orderedRatingElements[i].name == elementName)
				{
					ratingValue = i + 1; // zero-index match to one-indexed rating
				}
			}
			
			UpdateRatingElements();
			if (feedbackPopup != null)
			{
				feedbackPopup.UpdateRatingValue(ratingValue);
			}
		}
		
		public void UpdateRatingElements()
		{
			for (int i = 0; i < orderedRatingElements.Length; ++i)
			{
				// Example: pressing the third button gives rating 3, so sprites 0, 1 and 2 are on.
				// The sprite array must be at least as long as the button array.
				int ratingElement = i + 1;
				if (ratingElement <= ratingValue)
				{
					orderedForegroundSprites[i].enabled = true;
				}
				else
				{
					orderedForegroundSprites[i].enabled = false;
				}
			}
		}
	}
}
