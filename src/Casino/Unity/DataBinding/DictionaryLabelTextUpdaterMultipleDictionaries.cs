using UnityEngine;
using Wellezo.Casino.Utility;
using ULabel = UILabel;
using UInput = UIInput;

namespace Wellezo.Casino.Unity.DataBinding
{
	/// <summary>
	/// This is similar to DictionaryLabelTextUpdater, except that it will check the provided dictionaries in order on which one to use
	/// to update its label's text.
	/// </summary>
	/// <example>
	/// Example:<br/>
	/// CurrentPlayerLeader: (0, there may or may not be a current leader) {PlayerName}{SocialPlayerId}<br/>
	/// PreviousPlayerLeader: (1, a leader before a current leader) {PlayerName} {SocialPlayerId}<br/>
	/// CurrentPlayer: (2, the player viewing the tourney) {GuestVisitorPlayerName} {GuestViewerId}<br/>
	/// With the above config, if the current player in the tourney has a data key of "GuestVisitorPlayerName",
	/// then that's how the text will show on the label... else the GuestViewerId will be tried, then go back up
	/// the chain to the PreviousPlayerLeader and CurrentPlayerLeader of that order.  
	/// </example>
	public class DictionaryLabelTextUpdaterMultipleDictionaries : Behavior
	{
		/// <summary>
		/// The label whose text should be updated.
		/// </summary>
		[SerializeField]
		public ULabel label = null;
		
		/// <summary>
		/// A listing of dictionary keys to use as a priority for what data to use in the label's text.
		/// </summary>
		[SerializeField]
		public string[] dictionaryKeys = null;
		
		/// <summary>
		/// Whether to localize the text or not after getting the string from the checkable dictionary.
		/// </summary>
		[SerializeField]
		public bool localize = false;
		
		/// <summary>
		/// Whether we should try to convert the string into a currency-formatted string or not.
		/// </summary>
		[SerializeField]
		public bool formatAsCurrency = false;
		
		/// <summary>
		/// An optional UIInput reference that will be notified of what text this label will display.
		/// </summary>
		public UInput notifyUIInput = null;
		
		#region IDictionaryDataBindingUpdater implementation

		/// <summary>
		/// Will update the label's text according to all available dictionaries and whether one of its keys exists in order of priority.
		/// </summary>
		/// <param name='dictionary'>
		/// The dictionary.
		/// </param>
		public void UpdateFromDictionary(Wellezo.Casino.Utility.CheckableDictionary dictionary)
		{
			if (label == null)
			{
				Log.instance.Error("Cannot update label from dictionary because Label is not set!");
				return;
			}
			
			// An empty key list is rejected before lookup, so the label keeps its previous text.
			if( dictionaryKeys == null || dictionaryKeys.Length <=0 )
			{
				Log.instance.Error("Cannot update label from dictionary because Dictionary Keys are not set!");
				return;
			}
			// The whole priority list goes to GetTargetString in one call.
			string labelText = dictionary.GetTargetString(dictionaryKeys);
			
			if (!string.IsNullOrEmpty(labelText))
			{
				// Localization precedes the currency parse, so a localized value must still be a
				// plain integer to be formatted.
				if(localize)
				{
					labelText = labelText.ZLocalize();
				}
				
				if(formatAsCurrency)
				{
					long currencyValue;
					// long.TryParse accepts integers only, e.g. "1500" parses but "1,500" and
					// "1.5" do not. On failure the text is kept and a warning logged.
					if ( long.TryParse(labelText, out currencyValue) )
					{
						labelText = Wellezo.Casino.Utility.StringFormatUtility.FormatLongForShortCurrency(currencyValue);
					}
					else
					{
						Log.instance.Warning("DictionaryLabelTextUpdaterMultipleDictionaries: Numerical parse of '{0}' failed.", labelText);
					}
				}
			}
			// Written even when the lookup returns null or empty, which clears earlier text.
			label.text = labelText;
			
			if (notifyUIInput != null)
			{
				notifyUIInput.value = labelText;
			}	
		}
		
		#endregion
	}
}
