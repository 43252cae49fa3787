using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using Wellezo.Casino;

namespace Wellezo.Zdk
{
	/// <summary>
	/// IWebRequest over the engine's WWW. Send starts the transfer and a coroutine on the
	/// WebRequestManager that waits for it frame by frame. Timeout is the time a request is expected
	/// to take (NetStatus measures lag against it); the transfer is only abandoned at the hard
	/// timeout, Timeout times hardTimeoutMultiplier.
	/// </summary>
	public class UnityWebRequest : IWebRequest
	{
		/// <summary>
		/// Lever that holds the hard timeout multiplier.
		/// </summary>
		public const string HardTimeoutMultiplierName = "feature.UnifiedClient.webRequestHardTimeoutMultiplier";
		public const float DefaultHardTimeoutMultiplier = 5f;
		public const string FormContentType = "application/x-www-form-urlencoded";
		private const string StatusHeader = "STATUS";
		private const string ContentTypeHeader = "Content-Type";

		protected float hardTimeoutMultiplier = DefaultHardTimeoutMultiplier;

		private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		private WWW www;
		private float sendTime = -1f;
		private bool isSent;
		private bool isFinished;

		public UnityWebRequest()
		{
			Method = "GET";
		}

		public string Url { get; set; }

		public string Method { get; set; }

		public Dictionary<string, string> Parameters { get; set; }

		public Action<IWebRequest, IWebResponse> OnResponse { get; set; }

		/// <summary>
		/// Seconds since Send, 0 before it.
		/// </summary>
		public float Age
		{
			get { return isSent ? Time.realtimeSinceStartup - sendTime : 0f; }
		}

		public float Timeout { get; set; }

		public byte[] Bytes { get; set; }

		public float HardTimeout
		{
			get { return Timeout * hardTimeoutMultiplier; }
		}

		/// <summary>
		/// True once the response went out (or the request was disposed).
		/// </summary>
		public bool IsFinished
		{
			get { return isFinished; }
		}

		public string GetHeader(string name)
		{
			string value;
			return headers.TryGetValue(name, out value) ? value : null;
		}

		public void SetHeader(string name, string value)
		{
			headers[name] = value;
		}

		public bool HasHeader(string name)
		{
			return headers.ContainsKey(name);
		}

		public void Send()
		{
			if (isSent || isFinished)
			{
				Singleton<Log>.instance.Warning("UnityWebRequest.Send called twice for url={0}", Url);
				return;
			}
			isSent = true;
			sendTime = Time.realtimeSinceStartup;

			if (string.IsNullOrEmpty(Url))
			{
				Finish(new UnityWebResponse(Url, "UnityWebRequest has no url", 0));
				return;
			}

			WebRequestManager host = MonoBehaviourSingleton<WebRequestManager>.Singleton;
			if (host == null)
			{
				Finish(new UnityWebResponse(Url, "UnityWebRequest has no WebRequestManager to run on", 0));
				return;
			}

			byte[] body = BuildBody();
			try
			{
				www = new WWW(Url, body, headers);
			}
			catch (Exception e)
			{
				Singleton<Log>.instance.LogException(e, "UnityWebRequest.Send could not start url={0}", Url);
				Finish(new UnityWebResponse(Url, e.Message, 0));
				return;
			}

			NetStatus.NotifyRequestStarted(Timeout);
			SaferoutineEx.StartSaferoutine(host, WaitForResponse());
		}

		/// <summary>
		/// Answers without sending: the callback gets a response with status 0.
		/// </summary>
		public void SendFail()
		{
			if (isFinished)
			{
				return;
			}
			isSent = true;
			sendTime = Time.realtimeSinceStartup;
			Finish(new UnityWebResponse(Url, "Request was not sent", 0));
		}

		public void Dispose()
		{
			isFinished = true;
			DisposeTransfer();
		}

		/// <summary>
		/// Raw Bytes go as they are; otherwise Parameters go as a url-encoded form. Null (a GET)
		/// when there is neither.
		/// </summary>
		private byte[] BuildBody()
		{
			if (Bytes != null && Bytes.Length > 0)
			{
				return Bytes;
			}
			if (Parameters == null || Parameters.Count == 0)
			{
				return null;
			}

			StringBuilder form = new StringBuilder();
			foreach (KeyValuePair<string, string> field in Parameters)
			{
				if (form.Length > 0)
				{
					form.Append('&');
				}
				form.Append(Uri.EscapeDataString(field.Key));
				form.Append('=');
				form.Append(Uri.EscapeDataString(field.Value ?? string.Empty));
			}
			if (!HasHeader(ContentTypeHeader))
			{
				SetHeader(ContentTypeHeader, FormContentType);
			}
			return Encoding.UTF8.GetBytes(form.ToString());
		}

		private IEnumerator WaitForResponse()
		{
			while (www != null && !www.isDone)
			{
				if (HardTimeout > 0f && Age > HardTimeout)
				{
					string error = string.Format(CultureInfo.InvariantCulture, "Request timed out after {0:F1} seconds (hard timeout {1:F1})", Age, HardTimeout);
					DisposeTransfer();
					NetStatus.NotifyNetworkDown();
					Finish(new UnityWebResponse(Url, error, 0));
					yield break;
				}
				yield return null;
			}

			if (www == null)
			{
				// Disposed while waiting.
				yield break;
			}

			IWebResponse response = BuildResponse(www);
			DisposeTransfer();

			if (response.Status > 0)
			{
				NetStatus.NotifyNetworkUp();
			}
			else
			{
				NetStatus.NotifyNetworkDown();
			}
			Finish(response);
		}

		private IWebResponse BuildResponse(WWW done)
		{
			Dictionary<string, string> responseHeaders = done.responseHeaders ?? new Dictionary<string, string>();
			string error = done.error;
			int status = ParseStatus(responseHeaders, error);

			if (!string.IsNullOrEmpty(error) && status == 0)
			{
				return new UnityWebResponse(Url, error, status, responseHeaders);
			}
			return new UnityWebResponse(Url, done.text, done.bytes, error, status, responseHeaders);
		}

		/// <summary>
		/// The status line ("HTTP/1.1 404 Not Found") is in the STATUS header; an error text that
		/// starts with a code ("404 Not Found") gives it too. A finished transfer with neither and no
		/// error is a 200 (a local file).
		/// </summary>
		private static int ParseStatus(Dictionary<string, string> responseHeaders, string error)
		{
			foreach (KeyValuePair<string, string> header in responseHeaders)
			{
				if (string.Equals(header.Key, StatusHeader, StringComparison.OrdinalIgnoreCase) && header.Value != null)
				{
					string[] parts = header.Value.Split(' ');
					int code;
					if (parts.Length > 1 && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
					{
						return code;
					}
				}
			}

			if (string.IsNullOrEmpty(error))
			{
				return 200;
			}

			int errorCode;
			string[] errorParts = error.Split(' ');
			if (int.TryParse(errorParts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out errorCode) && errorCode >= 100 && errorCode < 600)
			{
				return errorCode;
			}
			return 0;
		}

		private void DisposeTransfer()
		{
			if (www != null)
			{
				www.Dispose();
				www = null;
			}
		}

		private void Finish(IWebResponse response)
		{
			if (isFinished)
			{
				return;
			}
			isFinished = true;

			if (response.Status != 200)
			{
				WebService.LeaveBreadcrumb(string.Format("Web request to {0} ended with status={1} error={2}", Url, response.Status, response.Error));
			}

			Action<IWebRequest, IWebResponse> callback = OnResponse;
			if (callback == null)
			{
				return;
			}
			try
			{
				callback(this, response);
			}
			catch (Exception e)
			{
				Singleton<Log>.instance.LogException(e, "UnityWebRequest response handler threw for url={0}", Url);
			}
		}

		/// <summary>
		/// What a UnityWebRequest answers with.
		/// </summary>
		public class UnityWebResponse : IWebResponse
		{
			private readonly string text;

			public UnityWebResponse(string url, string text, byte[] bytes, string error, int status)
				: this(url, text, bytes, error, status, new Dictionary<string, string>())
			{
			}

			public UnityWebResponse(string url, string text, byte[] bytes, string error, int status, Dictionary<string, string> headers)
			{
				Url = url;
				this.text = text;
				Bytes = bytes;
				Error = error;
				Status = status;
				Headers = headers ?? new Dictionary<string, string>();
			}

			public UnityWebResponse(string url, string error, int status)
				: this(url, null, null, error, status)
			{
			}

			public UnityWebResponse(string url, string error, int status, Dictionary<string, string> headers)
				: this(url, null, null, error, status, headers)
			{
			}

			public string Url { get; private set; }

			public int Status { get; private set; }

			public string Error { get; private set; }

			/// <summary>
			/// The body as text; decoded from Bytes as UTF-8 when no text was given.
			/// </summary>
			public string Text
			{
				get
				{
					if (text == null && Bytes != null)
					{
						return Encoding.UTF8.GetString(Bytes);
					}
					return text;
				}
			}

			public byte[] Bytes { get; private set; }

			public Dictionary<string, string> Headers { get; private set; }
		}
	}
}
