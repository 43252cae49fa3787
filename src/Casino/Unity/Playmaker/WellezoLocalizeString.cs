/*
 * Localizes a key with ZLocalize and stores the result in a string variable. Any configured
 * replacement token values are passed along with the key.
 */
using HutongGames.PlayMaker;
using Wellezo.Casino.Unity.Playmaker;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.Playmaker
{
	[ActionCategory("Localization")]
	[Tooltip("Takes a localization token and localizes it using ZLocalize.")]
	public class WellezoLocalizeString : FsmStateAction
	{
		public FsmString localizationKey;

		[UIHint(UIHint.Variable)]
		public FsmString storeString = string.Empty;

		[Tooltip("Optional replacement tokens to be inserted into the localized text")]
		public FsmString[] replacementTokens;

		public override void Reset()
		{
		}

		public override void OnEnter()
		{
			string value = localizationKey.Value;
			// A null or empty key leaves storeString unchanged, but the action still finishes.
			if (!string.IsNullOrEmpty(value))
			{
				if (replacementTokens == null || replacementTokens.Length == 0)
				{
					storeString.Value = value.ZLocalize();
				}
				else
				{
					// Token values are copied into a plain string array and reach ZLocalize in the
					// same order as they were configured.
					int tokenCount = replacementTokens.Length;
					string[] tokenValues = new string[tokenCount];
					for (int i = 0; i < tokenCount; i++)
					{
						tokenValues[i] = replacementTokens[i].Value;
					}
					storeString.Value = value.ZLocalize(tokenValues);
				}
			}
			Finish();
		}
	}
}
