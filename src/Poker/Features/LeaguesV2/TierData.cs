/*
 * Plain data holder for one league tier: its names, the points goal and ticket count for instant
 * promotion, promotion and demotion cutoffs with their tickets, and safe-zone tickets.
 */
namespace Wellezo.Poker.Features.LeaguesV2
{
	public class TierData
	{
		public string tierName;
		public string localizedName;

		public long instantPromotionPointsGoal;
		public int instantPromotionTickets;

		public int promotionCutoff;
		public int promotionTickets;

		public int demotionCutoff;
		public int demotionTickets;

		public int safeTickets;

		/// <summary>
		/// Formats the fields as space-separated name=value pairs on one line, with null strings
		/// rendered empty.
		/// </summary>
		public override string ToString()
		{
			return string.Format("tierName={0} localizedName={1} instantPromotionPointsGoal={2} promotionCutoff={3} " +
				"promotionTickets={4} demotionCutoff={5} demotionTickets={6} safeTickets={7}", tierName, localizedName,
				instantPromotionPointsGoal, promotionCutoff, promotionTickets, demotionCutoff, demotionTickets, safeTickets);
		}
	}
}
