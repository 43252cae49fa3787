/*
 * Holds one league interval's id, start and end, plus a countdown that runs down by itself. The
 * remaining seconds are stored together with the UTC moment they were set, and each read subtracts
 * the whole seconds elapsed since then, stopping at zero.
 */
using System;

namespace Wellezo.Poker.Features.Leagues
{
    public class LeaguesInterval
    {
        private ulong timeRemainingInSecondsInternal;
        private DateTime timeRemainingSetDate;

        public LeaguesInterval(int intervalId,
                                DateTime intervalStart,
                                DateTime intervalEnd,
                                ulong timeRemainingInSeconds)
        {
            this.intervalId = intervalId;
            this.intervalStart = intervalStart;
            this.intervalEnd = intervalEnd;
            this.timeRemainingInSeconds = timeRemainingInSeconds;
        }

        public DateTime intervalStart { get; private set; }
        public DateTime intervalEnd { get; private set; }
        public int intervalId { get; private set; }

        public ulong timeRemainingInSeconds
        {
            get
            {
                // Elapsed time is cut to whole seconds. For example, a value of 100 read 30.7 s
                // later gives 30 here, so the getter returns 70.
                ulong timeSinceSet = (ulong)(DateTime.UtcNow - timeRemainingSetDate).TotalSeconds;

                // Comparing before subtracting keeps the unsigned result from wrapping once the
                // countdown has run out.
                if (timeRemainingInSecondsInternal <= timeSinceSet)
                {
                    return 0;
                }
                else
                {
                    return timeRemainingInSecondsInternal - timeSinceSet;
                }
            }

            private set
            {
                // The set moment is recorded with the value so that later reads count from this
                // point.
                timeRemainingSetDate = DateTime.UtcNow;
                timeRemainingInSecondsInternal = value;
            }
        }
    }
}
