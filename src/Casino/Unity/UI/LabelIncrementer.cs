using System;
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI
{
    /// <summary>
    /// Steps a numeric label by one. Returns false and leaves the text unchanged when the label is
    /// missing, empty or neither a plain integer nor the text this class last wrote.
    /// </summary>
    public class LabelIncrementer : Behavior
    {
        [SerializeField]
        private UILabel label;
        
        private string lastText;
        private long lastValue;
        
        public bool IncrementLabel(bool isShort)
        {
            if (label == null)
            {
                return false;
            }
            
            string curr = label.text;
            if (string.IsNullOrEmpty(curr))
            {
                return false;
            }
            
            long val = 0;
            try
            {
                // Only plain integers parse; a label this class formatted as "1,234" or with a
                // currency suffix is stepped from the value it stored.
                val = curr == lastText ? lastValue : Convert.ToInt64(curr);
            }
            catch (Exception)
            {
                return false;
            }
            
            ++val;
            label.text = FormatLong(val, isShort);
            lastText = label.text;
            lastValue = val;
            
            return true;
        }
        
        public bool DecrementLabel(bool isShort)
        {
            if (label == null)
            {
                return false;
            }
            
            string curr = label.text;
            if (string.IsNullOrEmpty(curr))
            {
                return false;
            }
            
            long val = 0;
            try
            {
                val = curr == lastText ? lastValue : Convert.ToInt64(curr);
            }
            catch (Exception)
            {
                return false;
            }
            
            --val;
            label.text = FormatLong(val, isShort);
            lastText = label.text;
            lastValue = val;
            
            return true;
        }
        
        /// <summary>
        /// isShort selects the short currency format; otherwise the full number format is used.
        /// </summary>
        private string FormatLong(long labelLong, bool isShort)
        {
            string retString;
            if (isShort)
            {
                retString = labelLong.FormatLongForShortCurrency();
            }
            else
            {
                retString = labelLong.FormatLong();
            }
            
            return retString;
        }
    }
}
