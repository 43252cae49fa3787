/*
 * Build SKU codes with explicit, non-contiguous values; UnityEditorSku is -1.
 */
namespace Wellezo.Poker
{
	public enum GameSku
	{
		None = 0,
		UnityEditorSku = -1,
		IosUniversal = 1,
		Android = 2,
		IosHd = 3,
		Amazon = 24,
		Windows = 26
	}
}
