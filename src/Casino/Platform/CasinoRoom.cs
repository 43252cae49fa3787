namespace Wellezo.Casino.Platform
{
	/// <summary>
	/// One room of the casino zone's room list: its id, its game type and the machine theme shown
	/// on its card.
	/// </summary>
	public class CasinoRoom
	{
		public CasinoRoom(int id, string type, string theme)
		{
			this.id = id;
			this.type = type;
			this.theme = theme;
		}

		public int id { get; private set; }

		public string type { get; private set; }

		public string theme { get; private set; }

		public override string ToString()
		{
			return string.Format("id={0} type={1} theme={2}", id, type, theme);
		}
	}
}
