using System.Collections.Generic;

namespace Wellezo.Zdk
{
	/// <summary>
	/// The answer to an IWebRequest. Status is the HTTP status code, or 0 when no answer came
	/// (network error, hard timeout, request refused before sending).
	/// </summary>
	public interface IWebResponse
	{
		string Url { get; }

		int Status { get; }

		/// <summary>
		/// Null or empty when the transfer itself succeeded, whatever the status.
		/// </summary>
		string Error { get; }

		string Text { get; }

		byte[] Bytes { get; }

		Dictionary<string, string> Headers { get; }
	}
}
