/*
 * Turns a SmartFox data object into a read-only blind snapshot. FromSmartfoxDataObject returns
 * null unless both keys "n" and "t" are present. Otherwise it builds the model through the private
 * constructor, and the fields cannot change after that.
 */
using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Casino.Model.Mtt
{
public class TournamentStateModel
{
        public readonly long nextBigBlind;
        public readonly long timeBeforeNextBlindsIncrease;

        private TournamentStateModel(long nextBigBlind, long timeBeforeNextBlindsIncrease)
        {
            this.nextBigBlind = nextBigBlind;
            this.timeBeforeNextBlindsIncrease = timeBeforeNextBlindsIncrease;
        }

        public static TournamentStateModel FromSmartfoxDataObject(SmartFoxDataObject obj)
        {
            // Both keys must exist, so a caller must handle a null result when either is missing.
            if (!obj.ContainsKey("n") || !obj.ContainsKey("t"))
            {
                return null;
            }

            return new TournamentStateModel(
                obj.GetLong("n"),
                obj.GetLong("t")
                );
        }
    }
}
