namespace Wellezo.Casino.Model.Mtt
{
	/// <summary>
	/// Stages of a multi-table tournament, in the order the server moves through them.
	/// RegistrationClosed is a client-side stage: MttFeature uses it for a tournament whose start
	/// time has passed while the server still reports CheckingIn.
	/// </summary>
	public enum MttState
	{
		Unknown,
		Initialized,
		Scheduled,
		CheckingIn,
		RegistrationClosed,
		Shuffling,
		InProgress,
		Ended
	}
}
