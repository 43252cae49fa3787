using System.Collections.Generic;
using Wellezo.Poker.Features.CompetitionEvents.DataSources;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Model
{
	/// <summary>
	/// The data sources of the competition events, by event id: each event's config, the player's
	/// progress, its leaderboard and the extra information shown with it. Adding a source for an
	/// event replaces the one held before.
	/// </summary>
	public class CompetitionEventsDataModel
	{
		private readonly Dictionary<int, CompetitionEventsConfigDataSource> configDataSources = new Dictionary<int, CompetitionEventsConfigDataSource>();
		private readonly Dictionary<int, CompetitionEventsProgressDataSource> progressDataSources = new Dictionary<int, CompetitionEventsProgressDataSource>();
		private readonly Dictionary<int, CompetitionEventsLeaderboardDataSource> leaderboardDataSources = new Dictionary<int, CompetitionEventsLeaderboardDataSource>();
		private readonly Dictionary<int, CompetitionEventsAdditionalDataSource> additionalInfoDataSources = new Dictionary<int, CompetitionEventsAdditionalDataSource>();

		public void AddConfigDataSource(int eventId, CompetitionEventsConfigDataSource dataSource)
		{
			configDataSources[eventId] = dataSource;
		}

		public void AddProgressDataSource(int eventId, CompetitionEventsProgressDataSource dataSource)
		{
			progressDataSources[eventId] = dataSource;
		}

		public void AddLeaderboardDataSource(int eventId, CompetitionEventsLeaderboardDataSource dataSource)
		{
			leaderboardDataSources[eventId] = dataSource;
		}

		public void AddAdditionalInfoDataSource(int eventId, CompetitionEventsAdditionalDataSource dataSource)
		{
			additionalInfoDataSources[eventId] = dataSource;
		}

		/// <summary>
		/// Null for an event without a config.
		/// </summary>
		public CompetitionEventsConfigDataSource GetConfigDataSource(int eventId)
		{
			return Find(configDataSources, eventId);
		}

		public CompetitionEventsProgressDataSource GetProgressDataSource(int eventId)
		{
			return Find(progressDataSources, eventId);
		}

		public CompetitionEventsLeaderboardDataSource GetLeaderboardDataSource(int eventId)
		{
			return Find(leaderboardDataSources, eventId);
		}

		public CompetitionEventsAdditionalDataSource GetAdditionalInfoDataSource(int eventId)
		{
			return Find(additionalInfoDataSources, eventId);
		}

		private static T Find<T>(Dictionary<int, T> dataSources, int eventId) where T : class
		{
			T dataSource;
			return dataSources.TryGetValue(eventId, out dataSource) ? dataSource : null;
		}
	}
}
