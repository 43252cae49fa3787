using System.Security.Cryptography;

namespace Wellezo.Zdk.Security
{
	/// <summary>
	/// The SDK's own MD5 hash algorithm, for platforms without the system's crypto service
	/// provider (WPCompat.MD5CryptoServiceProvider derives from it). The digest is computed by the
	/// runtime's incremental MD5.
	/// </summary>
	public class MD5 : System.Security.Cryptography.MD5
	{
		private IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.MD5);

		public override void Initialize()
		{
			hash.Dispose();
			hash = IncrementalHash.CreateHash(HashAlgorithmName.MD5);
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			hash.AppendData(array, ibStart, cbSize);
		}

		protected override byte[] HashFinal()
		{
			return hash.GetHashAndReset();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				hash.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
