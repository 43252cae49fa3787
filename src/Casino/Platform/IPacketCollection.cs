namespace Wellezo.Casino.Platform
{
	/// <summary>
	/// A map from action keys to packet classes that can be loaded from the JSON written by its
	/// GeneratePacketJson (the sfxdata and zoomdata resources).
	/// </summary>
	public interface IPacketCollection
	{
		/// <summary>
		/// Replaces the whole map with the one in the JSON text.
		/// </summary>
		void InitFromJson(string jsonBlob);
	}
}
