/*
 * Queues named API calls and sends them as one form POST per flush. Each caller then gets its own
 * DapiResponse from the matching position in the answer list. CallBatched appends to the queue and
 * starts at most one coroutine on WebRequestManager that waits one frame, so calls made in the
 * same frame share a request. Flush copies the queue and clears it before sending, so calls added
 * later go in the next batch. A failure of the whole request (no url, refused request, bad status,
 * unreadable body) fails every call in that batch with the same error text. Exceptions from
 * callbacks are caught and logged so the remaining calls still get their answers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.JSON;

namespace Wellezo.Zdk
{
	/// <summary>
	/// Answer to one API call: Data is the call's result (null when it failed, see Error).
	/// </summary>
	public class DapiResponse
	{
		public DapiResponse(object data, string error)
		{
			Data = data;
			Error = error;
		}

		public object Data { get; private set; }

		public string Error { get; private set; }

		public bool IsSuccess
		{
			// Success is judged only by Error, so a call can succeed with null Data.
			get { return string.IsNullOrEmpty(Error); }
		}
	}

	/// <summary>
	/// Client of the API service (WellezoConstants.ApiUrl). Calls made with CallBatched during one
	/// frame go together, on the next frame, in one POST (field "batch": a JSON list of
	/// {method, params}) with the app and the user context; the answer is a JSON list with one
	/// {data, error} per call, in order. Calls made while offline wait for
	/// CheckInternetConnectionAndFlush.
	/// </summary>
	public class DapiClientV2
	{
		public const string BatchField = "batch";
		public const float RequestTimeoutSeconds = 15f;

		private static DapiClientV2 singleton;

		private readonly List<PendingCall> queue = new List<PendingCall>();
		private INetStatus netStatus;
		/// <summary>
		/// Keeps to one waiting FlushNextFrame at a time. It is cleared when that coroutine
		/// resumes, before the flush.
		/// </summary>
		private bool isFlushScheduled;

		public static DapiClientV2 Singleton
		{
			get
			{
				if (singleton == null)
				{
					singleton = new DapiClientV2();
				}
				return singleton;
			}
		}

		/// <summary>
		/// The session calls are made for, set at sign-in (CasinoUsersessionManager).
		/// </summary>
		public WellezoUsersession CurrentSessionObject { get; private set; }

		public void SetNetStatusInstance(INetStatus status)
		{
			netStatus = status;
		}

		public void SetToUserContext(WellezoUsersession session)
		{
			CurrentSessionObject = session;
		}

		public void CallBatched(string method, Dictionary<string, object> parameters, Action<DapiResponse> callback)
		{
			if (string.IsNullOrEmpty(method))
			{
				Singleton<Log>.instance.Error("DapiClientV2.CallBatched called without a method");
				return;
			}
			// Null parameters become an empty dictionary, so the call is serialized with empty
			// params.
			queue.Add(new PendingCall(method, parameters ?? new Dictionary<string, object>(), callback));
			ScheduleFlush();
		}

		/// <summary>
		/// Sends the waiting calls now if the net status says online (or there is none); otherwise
		/// as soon as the net status check answers online.
		/// </summary>
		public void CheckInternetConnectionAndFlush()
		{
			if (netStatus == null)
			{
				Flush();
				return;
			}
			// When the check answers offline, the queue is kept unsent. It goes out on a later
			// CheckInternetConnectionAndFlush, including the one scheduled by the next
			// CallBatched.
			netStatus.CheckInternetConnection(online =>
			{
				if (online)
				{
					Flush();
				}
				else
				{
					Singleton<Log>.instance.Channel("DAPI", "DapiClientV2: offline, keeping {0} calls", queue.Count);
				}
			});
		}

		private void ScheduleFlush()
		{
			if (isFlushScheduled)
			{
				return;
			}
			WebRequestManager host = MonoBehaviourSingleton<WebRequestManager>.Singleton;
			// Without a WebRequestManager there is nothing to host the coroutine, so the check and
			// flush run at once instead of next frame.
			if (host == null)
			{
				CheckInternetConnectionAndFlush();
				return;
			}
			isFlushScheduled = true;
			SaferoutineEx.StartSaferoutine(host, FlushNextFrame());
		}

		private IEnumerator FlushNextFrame()
		{
			yield return null;
			isFlushScheduled = false;
			CheckInternetConnectionAndFlush();
		}

		private void Flush()
		{
			if (queue.Count == 0)
			{
				return;
			}
			// Copying and clearing before sending means calls queued meanwhile cannot change this
			// batch, and no call is sent twice.
			List<PendingCall> batch = new List<PendingCall>(queue);
			queue.Clear();

			if (string.IsNullOrEmpty(WellezoConstants.ApiUrl))
			{
				Singleton<Log>.instance.Error("DapiClientV2.Flush has no WellezoConstants.ApiUrl, failing {0} calls", batch.Count);
				Answer(batch, null, "No API url");
				return;
			}

			List<object> calls = new List<object>();
			foreach (PendingCall call in batch)
			{
				calls.Add(new Dictionary<string, object> { { "method", call.method }, { "params", call.parameters } });
			}

			Dictionary<string, string> form = new Dictionary<string, string>();
			form[BatchField] = Json.Serialize(calls);
			form["appId"] = WellezoConstants.AppId ?? string.Empty;
			// The cast sends ClientId as its number.
			form["clientId"] = ((int)WellezoConstants.ClientId).ToString();
			WellezoUsersession session = CurrentSessionObject;
			// Without a session the form carries no user fields, and the calls are still sent.
			if (session != null)
			{
				form["snid"] = ((int)session.SnId).ToString();
				form["zid"] = session.Zid.ToString();
				form["token"] = session.SessionToken ?? string.Empty;
			}

			// The batch is captured in the callback, so the answer is matched against exactly the
			// calls that were sent.
			IWebRequest request = WebService.CreateRequest(WellezoConstants.ApiUrl, form, RequestTimeoutSeconds, (sent, response) => OnBatchResponse(batch, response));
			if (request == null)
			{
				Answer(batch, null, "Request refused");
				return;
			}
			MonoBehaviourSingleton<WebRequestManager>.Singleton.ScheduleRequest(request);
		}

		private void OnBatchResponse(List<PendingCall> batch, IWebResponse response)
		{
			// A missing response or any status other than 200 fails every call in the batch.
			if (response == null || response.Status != 200)
			{
				string error = response == null ? "No response" : string.Format("status={0} error={1}", response.Status, response.Error);
				Singleton<Log>.instance.Warning("DapiClientV2: batch of {0} calls failed, {1}", batch.Count, error);
				Answer(batch, null, error);
				return;
			}

			List<object> results = null;
			try
			{
				results = Json.Deserialize(response.Text) as List<object>;
			}
			catch (Exception e)
			{
				Singleton<Log>.instance.LogException(e, "DapiClientV2: could not read the batch answer");
			}
			if (results == null)
			{
				Answer(batch, null, "Unreadable answer");
				return;
			}

			for (int i = 0; i < batch.Count; i++)
			{
				// Results are matched by index, and a missing or non-object entry fails only its
				// own call. With 3 calls and the answer [{data:1},{error:"x"}], call 0 gets data
				// 1, call 1 gets error "x" and call 2 gets "No result for the call".
				Dictionary<string, object> result = i < results.Count ? results[i] as Dictionary<string, object> : null;
				if (result == null)
				{
					Answer(batch[i], null, "No result for the call");
					continue;
				}
				object data;
				object error;
				result.TryGetValue("data", out data);
				result.TryGetValue("error", out error);
				// Any non-null error value becomes text. An empty error string still counts as
				// success under IsSuccess.
				Answer(batch[i], data, error == null ? null : error.ToString());
			}
		}

		private static void Answer(List<PendingCall> batch, object data, string error)
		{
			foreach (PendingCall call in batch)
			{
				Answer(call, data, error);
			}
		}

		private static void Answer(PendingCall call, object data, string error)
		{
			// A call without a callback is sent but its answer is dropped.
			if (call.callback == null)
			{
				return;
			}
			try
			{
				call.callback(new DapiResponse(data, error));
			}
			catch (Exception e)
			{
				Singleton<Log>.instance.LogException(e, "DapiClientV2: handler of method={0} threw", call.method);
			}
		}

		private sealed class PendingCall
		{
			public readonly string method;
			public readonly Dictionary<string, object> parameters;
			public readonly Action<DapiResponse> callback;

			public PendingCall(string method, Dictionary<string, object> parameters, Action<DapiResponse> callback)
			{
				this.method = method;
				this.parameters = parameters;
				this.callback = callback;
			}
		}
	}
}
