using System;
using System.Collections.Generic;
using System.Text;

namespace Wellezo.Zdk
{
	/// <summary>
	/// Builds a web request. CasinoWebService installs the game's factory with SetRequestFactory.
	/// </summary>
	public delegate IWebRequest WebRequestFactory(string method, string url, Dictionary<string, string> parameters, byte[] payload, float timeout, Action<IWebRequest, IWebResponse> responseAction);

	/// <summary>
	/// Entry point for creating web requests: every request is built by the installed factory
	/// (a plain UnityWebRequest until one is installed). Scheduling them is WebRequestManager's job.
	/// </summary>
	public static class WebService
	{
		private static WebRequestFactory requestFactory = CreateDefaultRequest;

		/// <summary>
		/// Receives a line for every request that failed, for crash reports.
		/// </summary>
		public static Action<string> OnBreadcrumb;

		public static void SetRequestFactory(WebRequestFactory factory)
		{
			requestFactory = factory ?? CreateDefaultRequest;
		}

		/// <summary>
		/// A POST of the parameters as a form.
		/// </summary>
		public static IWebRequest CreateRequest(string url, Dictionary<string, string> parameters, float timeout, Action<IWebRequest, IWebResponse> doneAction)
		{
			return CreateRequest("POST", url, parameters, null, timeout, doneAction);
		}

		public static IWebRequest CreateRequest(string method, string url, float timeout, Action<IWebRequest, IWebResponse> doneAction)
		{
			return CreateRequest(method, url, null, null, timeout, doneAction);
		}

		/// <summary>
		/// Null when the factory refused the request.
		/// </summary>
		public static IWebRequest CreateRequest(string method, string url, Dictionary<string, string> parameters, byte[] payload, float timeout, Action<IWebRequest, IWebResponse> doneAction)
		{
			return requestFactory(method, url, parameters, payload, timeout, doneAction);
		}

		/// <summary>
		/// Describes a finished request (method, url, age, status, error, headers, and the body when
		/// includeBody is set) through display, and leaves it as a breadcrumb.
		/// </summary>
		public static void DiagnoseRequestResponse(IWebRequest request, IWebResponse response, bool includeBody, Action<string> display)
		{
			StringBuilder text = new StringBuilder();
			if (request != null)
			{
				text.AppendFormat("Request: method={0} url={1} age={2:F2}s timeout={3}s", request.Method, request.Url, request.Age, request.Timeout);
				if (request.Parameters != null)
				{
					text.AppendFormat(" parameters={0}", request.Parameters.Count);
				}
			}
			else
			{
				text.Append("Request: none");
			}

			if (response != null)
			{
				text.AppendFormat("; Response: status={0} error={1}", response.Status, response.Error);
				if (response.Headers != null)
				{
					foreach (KeyValuePair<string, string> header in response.Headers)
					{
						text.AppendFormat(" [{0}: {1}]", header.Key, header.Value);
					}
				}
				if (includeBody)
				{
					text.AppendFormat(" body={0}", response.Text);
				}
			}
			else
			{
				text.Append("; Response: none");
			}

			string diagnosis = text.ToString();
			LeaveBreadcrumb(diagnosis);
			if (display != null)
			{
				display(diagnosis);
			}
		}

		internal static void LeaveBreadcrumb(string crumb)
		{
			Action<string> breadcrumb = OnBreadcrumb;
			if (breadcrumb != null)
			{
				breadcrumb(crumb);
			}
		}

		private static IWebRequest CreateDefaultRequest(string method, string url, Dictionary<string, string> parameters, byte[] payload, float timeout, Action<IWebRequest, IWebResponse> responseAction)
		{
			UnityWebRequest request = new UnityWebRequest();
			request.Method = method;
			request.Url = url;
			request.Parameters = parameters;
			request.Bytes = payload;
			request.Timeout = timeout;
			request.OnResponse = responseAction;
			return request;
		}
	}
}
