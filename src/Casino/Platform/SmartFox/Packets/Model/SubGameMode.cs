namespace Wellezo.Casino.Platform.SmartFox.Packets.Model
{
	/// <summary>
	/// The special game a table is played for, on top of its own game type.
	/// </summary>
	public enum SubGameMode
	{
		None,
		CompetitionEvents,
	}
}
