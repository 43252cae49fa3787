using System.Collections.Generic;
using Wellezo.Casino;

namespace Wellezo.Zdk
{
	/// <summary>
	/// Queue of web requests: a scheduled request is sent as soon as fewer than
	/// MaxConcurrentRequests are on the way, in the order they were scheduled. While the net status
	/// says offline, a request's turn answers it at once as failed (SendFail) instead.
	/// </summary>
	public class WebRequestManager : MonoBehaviourSingleton<WebRequestManager>
	{
		public const int DefaultMaxConcurrentRequests = 20;

		private readonly Queue<IWebRequest> pending = new Queue<IWebRequest>();
		private readonly List<IWebRequest> active = new List<IWebRequest>();
		private int maxConcurrentRequests = DefaultMaxConcurrentRequests;
		private INetStatus netStatus;
		private bool isPumping;

		public int MaxConcurrentRequests
		{
			get { return maxConcurrentRequests; }
			set
			{
				if (value < 1)
				{
					Singleton<Log>.instance.Warning("WebRequestManager.MaxConcurrentRequests given {0}, using 1", value);
					value = 1;
				}
				maxConcurrentRequests = value;
				Pump();
			}
		}

		public void SetNetStatusInstance(INetStatus status)
		{
			netStatus = status;
		}

		public void ScheduleRequest(IWebRequest request)
		{
			if (request == null)
			{
				Singleton<Log>.instance.Error("WebRequestManager.ScheduleRequest called with a null request");
				return;
			}

			// The slot is given back when the answer arrives, before the caller's handler runs.
			System.Action<IWebRequest, IWebResponse> handler = request.OnResponse;
			request.OnResponse = (answered, response) =>
			{
				active.Remove(answered);
				try
				{
					if (handler != null)
					{
						handler(answered, response);
					}
				}
				finally
				{
					Pump();
				}
			};

			pending.Enqueue(request);
			Pump();
		}

		private void Update()
		{
			// A request disposed before its answer never calls back; its slot is freed here.
			active.RemoveAll(request => request is UnityWebRequest && ((UnityWebRequest)request).IsFinished);
			Pump();
		}

		private void Pump()
		{
			if (isPumping)
			{
				return;
			}
			isPumping = true;
			try
			{
				while (pending.Count > 0 && active.Count < maxConcurrentRequests)
				{
					IWebRequest next = pending.Dequeue();
					if (netStatus != null && !netStatus.IsOnline())
					{
						Singleton<Log>.instance.Channel("WWW", "WebRequestManager: offline, failing url={0}", next.Url);
						next.SendFail();
						continue;
					}
					active.Add(next);
					next.Send();
				}
			}
			finally
			{
				isPumping = false;
			}
		}

		protected override void OnDestroy()
		{
			foreach (IWebRequest request in active)
			{
				request.Dispose();
			}
			active.Clear();
			pending.Clear();
			base.OnDestroy();
		}
	}
}
