using UnityEngine;
using Wellezo.Casino.Unity.Localization;

/// <summary>
/// Translates a UILabel through a source implementing ILocalizeDataSource instead of the global
/// Manager.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class LocalizeLabelFromDataSource : Wellezo.Casino.Unity.Behavior
{
		public Wellezo.Casino.Unity.Behavior source;
		public string key = string.Empty;
		
		// Localize the text upon creation of this node
		void Start ()
        {
                // Checked once at Start; a source without the interface only logs a warning and
                // the label text stays as it is.
                if (this.source is ILocalizeDataSource)
                {
                        this.Localize();
                }
                else
                {
                        Wellezo.Casino.Singleton<Wellezo.Casino.Log>.instance.Warning(this.source.gameObject.name + " does not implement ILocalizeDataSource.");
                }
		}
		
		private UILabel label;
		
		// Caches the target label reference the first time the Localize function is called
		void Localize ()
		{
				if (this.label == null)
				{
						this.label = this.GetComponent<UILabel>();
				}
				
				ILocalizeDataSource data = (ILocalizeDataSource)this.source;
				
				// An empty key takes the label's text and keeps it, as in LocalizableLabel.
				if (string.IsNullOrEmpty(this.key))
				{
						this.key = this.label.text;
				}
				
				// Check to see if our string is valid
				if (string.IsNullOrEmpty(this.key) == false)
				{
						this.label.text = data.GetLocalizedTextFromKey(this.key);
				}
		}
}
