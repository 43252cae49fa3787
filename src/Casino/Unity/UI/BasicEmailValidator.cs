/*
 * Checks email inputs as the user types: a change in any field of emailFields re-checks the first
 * field against a loose pattern, then requires every other field to equal it exactly. Each result
 * sets isEmailValid and the status label's localized text, and leaves exactly one indicator group
 * active. The change handlers are added in Start and removed in OnDestroy.
 */
using System.Text.RegularExpressions;
using Wellezo.Casino.Utility;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI
{
	public class BasicEmailValidator : Behavior
	{
		private const string EmailValidationPattern = @"^[^@]+@[^@]+\.[^@]+$";
		
		public UIInput[] emailFields;
		public GameObject[] invalidEmailIndicators;
		public GameObject[] nonMatchingEmailIdicators;
		public GameObject[] validIndicators;
		
		public UILabel statusLabel;

		public string invalidEmailLocalizationKey;
		public string nonMatchingEmailLocalizationKey;
		public string validEmailLocalizationKey;
	
		public bool isEmailValid { get; private set; }

		#region monobehaviour methods
		private void Start ()
		{
			Behavior.AssertTrue(emailFields.Length > 0, "this.emailFields.Length={0} which is <= 0", emailFields.Length, "email");
			
			// Stays false until the first edit, because validation only runs from the onChange
			// handler.
			isEmailValid = false;
			
			foreach (UIInput input in emailFields) 
			{
				EventDelegate.Add(input.onChange, InputFieldUpdated);	
			}
		}
		
		private void OnDestroy ()
		{
			foreach (UIInput input in emailFields)
			{
				EventDelegate.Remove(input.onChange, InputFieldUpdated);
			}
		}
		#endregion
	
		#region private methods
		private void InputFieldUpdated ()
		{
			if (emailFields.Length == 0)
			{
				OnInvalidEmail();
				return;
			}	
			
			// The first field is the reference; any later fields only serve as confirmation copies
			// that must match it.
			string inputEmail = emailFields[0].value;
			
	        // Check for an email parts
	        if (!Regex.IsMatch (inputEmail, EmailValidationPattern))
			{
				OnInvalidEmail();
	            return;
	        }		    
			
			// Check for equalivalent emails
			for (int emailField = 1, numEmailFields = emailFields.Length; 
                emailField < numEmailFields; 
                emailField++) 
	        {
				string otherEmail = emailFields[emailField].value;
				if (inputEmail != otherEmail)
				{
					OnNonMatchingEmails();
					return;
				}
	        }
			
			OnValidEmail();
		}
				
		private void OnInvalidEmail ()
		{
			isEmailValid = false;
			SetStatusLabel(invalidEmailLocalizationKey);
			
			MassSetActive(validIndicators, false);
			MassSetActive(nonMatchingEmailIdicators, false);
			MassSetActive(invalidEmailIndicators, true);
		}
		
		private void OnNonMatchingEmails ()
		{
			isEmailValid = false;
			SetStatusLabel(nonMatchingEmailLocalizationKey);
			
			MassSetActive(invalidEmailIndicators, false);
			MassSetActive(validIndicators, false);
			MassSetActive(nonMatchingEmailIdicators, true);
		}
		
		private void OnValidEmail ()
		{
			isEmailValid = true;
			SetStatusLabel(validEmailLocalizationKey);
			
			MassSetActive(invalidEmailIndicators, false);
			MassSetActive(nonMatchingEmailIdicators, false);
			MassSetActive(validIndicators, true);
		}
		
		
		private void SetStatusLabel (string statusText)
		{
			if (statusLabel == null)
			{
				return;
			}
			
			// An empty or missing localization key clears the label instead of localizing it.
			if (string.IsNullOrEmpty(statusText))
			{
				statusLabel.text = string.Empty;
			}
			else
			{
				statusLabel.text = statusText.ZLocalize();
			}
		}
		
		private void MassSetActive (GameObject[] gameObjects, bool shouldBeActive)
		{
			foreach (GameObject go in gameObjects)
			{
				go.SetActive(shouldBeActive);
			}
		}
		#endregion
		
	}
}
