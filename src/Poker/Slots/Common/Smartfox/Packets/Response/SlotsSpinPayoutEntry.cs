/*
 * Holds one payout result from a spin: its result type, the payout rounded to a whole number, and
 * the details of the symbols that matched.
 */
using System;

using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Poker.Slots.Common.Smartfox.Packets.Response;

namespace Wellezo.Poker.Slots.Common.Smartfox.Packets.Response
{
    public class SlotsSpinPayoutEntry
    {
        public string payoutType { get; private set; }
        public long payoutAmount { get; private set; }
        public SlotsSpinPayoutEntryMatchDetails matchDetails { get; private set; }
        
        #region Constructors
        public SlotsSpinPayoutEntry()
        {
        }
        #endregion
        #region Methods
        public void Populate(SmartFoxDataObject dataObject, long bet)
        {
            this.payoutType = dataObject.GetString("resultType");
            // The payout arrives as a double, and Math.Round rounds ties to even: 12.5 becomes 12
            // and 13.5 becomes 14.
            this.payoutAmount = (long)Math.Round(dataObject.GetDouble("payout"));
            
            this.matchDetails = new SlotsSpinPayoutEntryMatchDetails();
            // The "match" object must be present; it is cast to a data object and parsed into the
            // details.
            this.matchDetails.Populate((SmartFoxDataObject)dataObject.GetItem("match"));
        }
        #endregion        
    }
}
