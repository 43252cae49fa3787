/*
 * Disposable request contract holding a URL, method, string parameters, headers, body bytes and a
 * float timeout, with a float Age. Send and SendFail are its two dispatch calls, and OnResponse
 * receives the request paired with an IWebResponse.
 */
using System;
using System.Collections.Generic;

namespace Wellezo.Zdk
{
	public interface IWebRequest : System.IDisposable
	{
		string Url { get; set; }

		string Method { get; set; }

		Dictionary<string, string> Parameters { get; set; }

		string GetHeader(string name);

		void SetHeader(string name, string value);

		bool HasHeader(string name);

		/// <summary>
		/// The callback receives the request itself along with its response, so one handler can
		/// serve several requests and still tell them apart.
		/// </summary>
		Action<IWebRequest, IWebResponse> OnResponse { get; set; }

		float Age { get; }

		float Timeout { get; set; }

		byte[] Bytes { get; set; }

		void Send();

		void SendFail();
	}
}
