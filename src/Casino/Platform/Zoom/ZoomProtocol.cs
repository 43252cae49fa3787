namespace Wellezo.Casino.Platform.Zoom
{
	/// <summary>
	/// The Zoom presence protocol: one message per line, its items separated by spaces. A request
	/// is "version command key:value ..."; a response "version command" followed by its items in
	/// fixed positions. Items holding free text are URL-encoded so they carry no spaces.
	/// </summary>
	public static class ZoomProtocol
	{
		public const string Version = "1";

		public const char ItemSeparator = ' ';

		public const char MessageTerminator = '\n';
	}
}
