using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Casino.Model.Mtt
{
/// <summary>
/// Holds blind-timing state read from a server data object.
/// </summary>
public class MttTournamentStateModel
{
        public readonly long nextBigBlind;
        public readonly long timeBeforeNextBlindsIncrease;

        private MttTournamentStateModel(long nextBigBlind, long timeBeforeNextBlindsIncrease)
        {
            this.nextBigBlind = nextBigBlind;
            this.timeBeforeNextBlindsIncrease = timeBeforeNextBlindsIncrease;
        }

        public static MttTournamentStateModel FromSmartfoxDataObject(SmartFoxDataObject obj)
        {
            // Both fields are required; a partial object yields null, which callers must handle.
            if (!obj.ContainsKey("n") || !obj.ContainsKey("t"))
            {
                return null;
            }

            return new MttTournamentStateModel(
                obj.GetLong("n"),
                obj.GetLong("t")
                );
        }
    }
}
