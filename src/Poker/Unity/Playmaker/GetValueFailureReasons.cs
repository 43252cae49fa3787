/*
 * Fixed messages that name which object was null when a value lookup fails: the table feature,
 * table model, table configuration, leagues feature or Mtt feature.
 */
namespace Wellezo.Poker.Unity.Playmaker
{
	public static class GetValueFailureReasons
	{
		public const string NoTableFeature = "Table feature is null";
		public const string NoTableModel = "Table model is null";
		public const string NoTableConfiguration = "Table Configuration is null";
		public const string NoLeaguesFeature = "Leagues feature is null";
        public const string NoMttFeature = "Mtt feature is null";
	}
}
