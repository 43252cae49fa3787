namespace Wellezo.Casino.Platform.SmartFox.Packets.Model
{
	/// <summary>
	/// How the table scene is to be shown: the name of the table prefab to load instead of the
	/// one of the table's type.
	/// </summary>
	public class TableSceneConfig
	{
		public const string PrefabKey = "prefab";

		public TableSceneConfig(string prefab)
		{
			this.prefab = prefab;
		}

		/// <summary>
		/// Empty or null to keep the default prefab.
		/// </summary>
		public string prefab { get; private set; }

		public static TableSceneConfig FromSmartfoxDataObject(SmartFoxDataObject data)
		{
			return new TableSceneConfig(data.ContainsKey(PrefabKey) ? data.GetString(PrefabKey) : null);
		}
	}
}
