namespace Wellezo.Casino.Platform
{
	/// <summary>
	/// Positions of the pieces of a "%xt%" string once split on '%'. The string starts with '%',
	/// so piece 0 is empty: "%xt%fold%12%3%" gives "", "xt", "fold", "12", "3", "".
	/// </summary>
	public static class RoomPacketElementIndex
	{
		/// <summary>
		/// The message type, "xt".
		/// </summary>
		public const int MessageType = 1;

		/// <summary>
		/// The command name.
		/// </summary>
		public const int Command = 2;

		/// <summary>
		/// The id of the room the message comes from.
		/// </summary>
		public const int RoomId = 3;

		/// <summary>
		/// The first data piece; the packet's own fields start here.
		/// </summary>
		public const int Data = 4;
	}
}
