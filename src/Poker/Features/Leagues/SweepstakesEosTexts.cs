/*
 * Reads the texts for the sweepstakes screens from a dictionary keyed by short codes: header and
 * subheader, entry points, the email header, the confirmation header and message, and three button
 * labels. Each value is read once in the constructor with an empty string as the fallback, so a
 * missing key gives empty text rather than null.
 */
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Leagues
{
    public class SweepstakesEosTexts
    {
        private const string HeaderKey = "h";
        private const string SubHeaderKey = "s";
        private const string EntryPointKey = "ep";
        private const string EmailHeaderKey = "eh";
        private const string EmailConfirmationHeaderKey = "ech";
        private const string EmailConfirmationMessageKey = "ecm";
        private const string EnterSweepstakesButtonKey = "esb";
        private const string SubmitEmailButtonKey = "sb";
        private const string DoneButtonKey = "db";

        public SweepstakesEosTexts(CheckableDictionary textCopies)
        {
            // Each key constant feeds exactly one property. Adding a text needs a new key, a new
            // property and a new line here.
            header = textCopies.GetString(HeaderKey, string.Empty);
            subHeader = textCopies.GetString(SubHeaderKey, string.Empty);
            entryPoints = textCopies.GetString(EntryPointKey, string.Empty);
            emailHeader = textCopies.GetString(EmailHeaderKey, string.Empty);
            emailConfirmationHeader = textCopies.GetString(EmailConfirmationHeaderKey, string.Empty);
            emailConfirmationMessage = textCopies.GetString(EmailConfirmationMessageKey, string.Empty);
            enterSweepstakesButton = textCopies.GetString(EnterSweepstakesButtonKey, string.Empty);
            submitEmailButton = textCopies.GetString(SubmitEmailButtonKey, string.Empty);
            doneButton = textCopies.GetString(DoneButtonKey, string.Empty);
        }

        public string header { get; private set; }
        public string subHeader { get; private set; }
        public string entryPoints { get; private set; }
        public string emailHeader { get; private set; }
        public string emailConfirmationHeader { get; private set; }
        public string emailConfirmationMessage { get; private set; }
        public string enterSweepstakesButton { get; private set; }
        public string submitEmailButton { get; private set; }
        public string doneButton { get; private set; }
    }
}
