
namespace Wellezo.Casino.Utility.WPCompat
{
	/// <summary>
	/// MD5CryptoServiceProvider backed by the custom MD5 implementation, for platforms
	/// where System.Security.Cryptography.MD5CryptoServiceProvider is not available.
	/// </summary>
	public class MD5CryptoServiceProvider : Wellezo.Zdk.Security.MD5
	{
	}
}
