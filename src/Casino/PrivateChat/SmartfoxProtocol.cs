using System;
using System.Collections.Generic;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.PrivateChat
{
	/// <summary>
	/// A request and reply exchange over one SmartFox session: Send passes the request to the
	/// session and calls back with the reply of responseCommand that answers it, or fails once the
	/// timeout passes. With id functions, replies are matched to requests by id; without them,
	/// in the order the requests were sent.
	/// </summary>
	public sealed class SmartfoxProtocol<TRequest, TResponse> : IDisposable
		where TRequest : ISmartFoxRequestPacket
		where TResponse : class, ISmartFoxPacket
	{
		private sealed class PendingRequest
		{
			public int id;
			public Action<TResponse> onSuccess;
			public Action onFailure;
		}

		private readonly SmartfoxSession session;
		private readonly Func<TRequest, int> requestId;
		private readonly Func<TResponse, int> responseId;
		private readonly string responseCommand;
		private readonly long timeoutMilliseconds;
		private readonly List<PendingRequest> pending = new List<PendingRequest>();
		private bool disposed;

		public SmartfoxProtocol(SmartfoxSession session, string responseCommand, long timeoutMilliseconds)
			: this(session, null, null, responseCommand, timeoutMilliseconds)
		{
		}

		public SmartfoxProtocol(SmartfoxSession session, Func<TRequest, int> requestId, Func<TResponse, int> responseId, string responseCommand, long timeoutMilliseconds)
		{
			this.session = session;
			this.requestId = requestId;
			this.responseId = responseId;
			this.responseCommand = responseCommand;
			this.timeoutMilliseconds = timeoutMilliseconds;
			session.AddResponseHandler(responseCommand, OnResponse);
		}

		/// <summary>
		/// onSuccess gets the reply; onFailure runs instead when no reply comes within the timeout
		/// or the protocol is disposed first. Either may be null.
		/// </summary>
		public void Send(TRequest request, Action<TResponse> onSuccess, Action onFailure)
		{
			if (disposed)
			{
				Singleton<Log>.instance.Error("SmartfoxProtocol.Send called after Dispose, responseCommand={0}", responseCommand);
				if (onFailure != null)
				{
					onFailure();
				}
				return;
			}
			PendingRequest entry = new PendingRequest();
			entry.id = requestId != null ? requestId(request) : 0;
			entry.onSuccess = onSuccess;
			entry.onFailure = onFailure;
			pending.Add(entry);

			session.SendMessage(request);
			// The entry itself is the requester, so a reply cancels just its own timeout.
			CasinoUtility.InvokeAfterDelay(entry, timeoutMilliseconds, () => OnTimeout(entry));
		}

		private void OnResponse(string commandName, ISmartFoxPacket packet)
		{
			TResponse response = packet as TResponse;
			if (response == null)
			{
				Singleton<Log>.instance.Error("SmartfoxProtocol got commandName={0} with packet type {1}, expected {2}", commandName, packet.GetType().Name, typeof(TResponse).Name);
				return;
			}
			PendingRequest entry = null;
			if (responseId != null)
			{
				int id = responseId(response);
				entry = pending.Find(p => p.id == id);
			}
			else if (pending.Count > 0)
			{
				entry = pending[0];
			}
			if (entry == null)
			{
				Singleton<Log>.instance.Warning("SmartfoxProtocol got commandName={0} with no request waiting for it", commandName);
				return;
			}
			pending.Remove(entry);
			CasinoUtility.CancelInvokeByRequester(entry);
			if (entry.onSuccess != null)
			{
				entry.onSuccess(response);
			}
		}

		private void OnTimeout(PendingRequest entry)
		{
			if (!pending.Remove(entry))
			{
				return;
			}
			Singleton<Log>.instance.Warning("SmartfoxProtocol timed out after {0} ms waiting for {1}", timeoutMilliseconds, responseCommand);
			if (entry.onFailure != null)
			{
				entry.onFailure();
			}
		}

		/// <summary>
		/// Stops listening to the session and fails the requests still waiting.
		/// </summary>
		public void Dispose()
		{
			if (disposed)
			{
				return;
			}
			disposed = true;
			session.RemoveResponseHandler(responseCommand, OnResponse);
			List<PendingRequest> waiting = new List<PendingRequest>(pending);
			pending.Clear();
			foreach (PendingRequest entry in waiting)
			{
				CasinoUtility.CancelInvokeByRequester(entry);
				if (entry.onFailure != null)
				{
					entry.onFailure();
				}
			}
		}
	}
}
