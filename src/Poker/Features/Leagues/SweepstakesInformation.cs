/*
 * Holds one season's sweepstakes entry count and end time.
 */
using System;

namespace Wellezo.Poker.Features.Leagues
{
    public class SweepstakesInformation
    {
        public SweepstakesInformation(int intervalId, ulong sweepstakesEntries, DateTime endTime)
        {
            // The constructor's intervalId argument is stored as seasonId.
            seasonId = intervalId;
            this.sweepstakesEntries = sweepstakesEntries;
            this.endTime = endTime;
        }

        public int seasonId { get; private set; }
        public ulong sweepstakesEntries { get; private set; }
        public DateTime endTime { get; private set; }
    }
}
