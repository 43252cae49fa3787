/*
 * Holds one reward bundle: chips, sets of table gift and discount numbers, sweepstakes entries,
 * league points and experience points, all set in the constructor.
 */
using System.Collections.Generic;

namespace Wellezo.Poker.Features.Leagues
{
    public class Rewards
    {
        public Rewards(uint chips, HashSet<int> tableGifts, long sweepstakesEntries, HashSet<int> discounts, long leaguesPoints, uint experiencePoints)
        {
            this.chips = chips;
            // The sets are stored as passed, so later changes the caller makes to them show
            // through here.
            this.tableGifts = tableGifts;
            this.sweepstakesEntries = sweepstakesEntries;
            this.discounts = discounts;
            this.leaguesPoints = leaguesPoints;
            this.experiencePoints = experiencePoints;
        }

        public uint chips { get; private set; }
        public HashSet<int> tableGifts { get; private set; }
        public long sweepstakesEntries { get; private set; }
        public HashSet<int> discounts { get; private set; }
        public long leaguesPoints { get; private set; }
        /// <summary>
        /// Exposed as long although the constructor takes a uint, which widens without loss.
        /// </summary>
        public long experiencePoints { get; private set; }
    }
}
