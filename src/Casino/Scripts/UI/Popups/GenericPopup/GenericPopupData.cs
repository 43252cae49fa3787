/*
 * Turns the configuration dictionary returned for a popup feature into plain fields that
 * GenericPopup reads. Each label comes from a nested dictionary whose string entry holds the text,
 * and anything absent stays empty. Up to two buttons are read in order from the buttons array, and
 * the three checks at the end tell the popup which parts it can show.
 */
using System.Collections.Generic;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.StatTracking;

namespace Wellezo.Casino.Scripts.UI.Popups.GenericPopup
{
    /// <summary>
    /// Generic popup data.
    /// Deserialize the data for the generic popup!
    /// </summary>
    public class GenericPopupData
    {   
        #region constants
        //Params
        private const string ReferrerParam = "referrer";
        private const string PrimaryLabelParam = "primary_label";
        private const string SecondaryLabelParam = "secondary_label";
        private const string TertiaryLabelParam = "tertiary_label";
        private const string LegalLabelParam = "legal_label";
        private const string StringParam = "string";
        private const string ButtonParam = "buttons";
        private const string ChipGrantAmountParam = "chip_grant_amount";
        /// <summary>
        /// Read twice below to decide showCancelButton.
        /// </summary>
        private const string ShowCloseButtonParam = "close_button_enabled";
        private const string ImageUrlParam = "image_unified";

        private const string ButtonLabelParam = "button_label";
        private const string ButtonFunctionParam = "button_function";

        //Misc
        private const int FirstButtonIndex = 1;
        /// <summary>
        /// Button entries beyond this count are ignored.
        /// </summary>
        private const int MaxNumberOfButtons = 2;
        #endregion constants
        public string referrer = string.Empty;
        public string primaryLabel = string.Empty;
        public string secondaryLabel = string.Empty;
        public string tertiaryLabel = string.Empty;
        public string legalLabel = string.Empty;

        public string button1Label = string.Empty;
        public string button1Action = string.Empty;
        public string button2Label = string.Empty;
        public string button2Action = string.Empty;

        public bool showCancelButton;
        public int chipsToGrant = 0;

        public string imageUrl = string.Empty;

        public GenericPopupData(CheckableDictionary configuration)
        {
            referrer = configuration.GetString(ReferrerParam, string.Empty);
            if (configuration.Contains(PrimaryLabelParam))
            {
                CheckableDictionary primaryLabelDict = new CheckableDictionary(configuration.GetDictionary(PrimaryLabelParam));
                primaryLabel = primaryLabelDict.GetString(StringParam, string.Empty);
            }
            if (configuration.Contains(SecondaryLabelParam))
            {
                CheckableDictionary secondaryLabelDict = new CheckableDictionary(configuration.GetDictionary(SecondaryLabelParam));
                secondaryLabel = secondaryLabelDict.GetString(StringParam, string.Empty);
            }
            if (configuration.Contains(TertiaryLabelParam))
            {
                CheckableDictionary tertiaryLabelDict = new CheckableDictionary(configuration.GetDictionary(TertiaryLabelParam));
                tertiaryLabel = tertiaryLabelDict.GetString(StringParam, string.Empty);
            }
            // Zero or a missing value leaves chipsToGrant at 0, so both paths give the same
            // result.
            if (configuration.GetIntFromString(ChipGrantAmountParam, 0) != 0)
            {
                chipsToGrant = configuration.GetIntFromString(ChipGrantAmountParam, 0);
            }
            if (configuration.Contains(LegalLabelParam))
            {
                CheckableDictionary legalLabelDict = new CheckableDictionary(configuration.GetDictionary(LegalLabelParam));
                legalLabel = legalLabelDict.GetString(StringParam, string.Empty);

            }
            // showCancelButton becomes true only when this read (default true) and the next read
            // (default false) both give true; otherwise it keeps its default false.
            if(configuration.GetBool(ShowCloseButtonParam, true))
            {
                showCancelButton = configuration.GetBool(ShowCloseButtonParam, false);
            }
            // An empty value leaves imageUrl at its empty default.
            if(configuration.GetString(ImageUrlParam, string.Empty) != string.Empty)
            {
                imageUrl = configuration.GetString(ImageUrlParam, string.Empty);
            }
            if (configuration.Contains(ButtonParam))
            {
                // buttonNumber counts accepted button dictionaries, not array positions; null or
                // non-dictionary entries use no slot, so ["x", {A}, {B}, {C}] fills button 1 from
                // A and button 2 from B, and ignores C.
                int buttonNumber = FirstButtonIndex;
                List<object> buttons = configuration.GetArray(ButtonParam);
                CheckableDictionary buttonDictionary = null;
                foreach (object buttonObject in buttons)
                {
                    if (buttonObject != null && buttonObject is System.Collections.Generic.Dictionary<string, object> && buttonNumber <= MaxNumberOfButtons)
                    {
                        buttonDictionary = new CheckableDictionary(buttonObject as System.Collections.Generic.Dictionary<string, object>);
                        // A missing label or function leaves that button's field empty, which
                        // fails its validity check and keeps the button hidden.
                        if (buttonDictionary.Contains(ButtonLabelParam))
                        {
                            CheckableDictionary labelDict = new CheckableDictionary(buttonDictionary.GetDictionary(ButtonLabelParam));
                            if (buttonNumber == FirstButtonIndex)
                            {
                                button1Label = labelDict.GetString(StringParam, string.Empty);
                            }
                            else
                            {
                                 button2Label = labelDict.GetString(StringParam, string.Empty);
                            }
                        }
                        if (buttonDictionary.Contains(ButtonFunctionParam))
                        {
                            if (buttonNumber == FirstButtonIndex)
                            {
                                button1Action = buttonDictionary.GetString(ButtonFunctionParam, GenericPopup.SupportedButtonAction.dismiss.ToString());
                            }
                            else
                            {
                                button2Action = buttonDictionary.GetString(ButtonFunctionParam, GenericPopup.SupportedButtonAction.dismiss.ToString());
                            }
                        }
                        buttonNumber++;
                    }
                }
            }
        }

        public bool IsButton1DataValid()
        {
            // A button is shown only with both a label and an action.
            return ((button1Label != string.Empty) && (button1Action != string.Empty));
        }

        public bool IsButton2DataValid()
        {
            return ((button2Label != string.Empty) && (button2Action != string.Empty));
        }

        public bool IsPopupDataValid()
        {
            // The primary label is the only required field.
            return primaryLabel != string.Empty;
        }
    }
}
