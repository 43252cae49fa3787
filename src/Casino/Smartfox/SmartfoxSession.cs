using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Wellezo.Casino.Platform.Network;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Smartfox
{
	/// <summary>
	/// One connection to a SmartFox game server. It owns the TCP socket: messages go both ways as
	/// UTF-8 text ended by a '\0' byte. Outgoing requests are written by SmartFoxPacketProducer;
	/// incoming messages are read on a background thread, then parsed by SmartFoxPacketProcessor
	/// and dispatched to the handlers registered for their command on the next frame, so handlers
	/// and events always run on the frame thread.
	/// </summary>
	public class SmartfoxSession : IDisposable
	{
		public delegate void ResponseHandler(string commandName, ISmartFoxPacket packet);

		public delegate void ConnectedHandler();

		public delegate void ErrorHandler(Exception e);

		public delegate void DisconnectedHandler(DisconnectReason reason, Exception e);

		public delegate void LoggedInHandler();

		public delegate void LoggedOutHandler();

		public delegate void LoginFailedHandler(string errorMessage);

		public delegate void ConnectionTimedOutHandler(bool sessionResuming);

		public delegate void JoinedNewRoomHandler(int fromRoomId, int toRoomId);

		/// <summary>
		/// The room id SmartFox gives a zone's lobby room.
		/// </summary>
		public const int DefaultLobbyId = 1;

		public const byte MessageTerminator = 0;

		private const int ReadBufferSize = 8192;

		/// <summary>
		/// Raised on the frame thread once the socket is open, before the subclass's OnConnected
		/// work (a login) runs.
		/// </summary>
		public event ConnectedHandler connected;

		/// <summary>
		/// Raised when the connection could not be opened or the socket failed.
		/// </summary>
		public event ErrorHandler error;

		public event DisconnectedHandler disconnected;

		public event LoggedInHandler loggedIn;

		public event LoggedOutHandler loggedOut;

		public event LoginFailedHandler loginFailed;

		/// <summary>
		/// Raised by the heartbeat controller when the server has gone quiet for too long; the
		/// connection is dropped right after.
		/// </summary>
		public event ConnectionTimedOutHandler connectionTimedOut;

		/// <summary>
		/// Raised when roomId changes, with the old and the new room.
		/// </summary>
		public event JoinedNewRoomHandler joinedNewRoom;

		private event ResponseHandler globalResponseHandler;

		private readonly Dictionary<string, ResponseHandler> responseHandlers = new Dictionary<string, ResponseHandler>();

		private readonly SmartFoxPacketProcessor packetProcessor = new SmartFoxPacketProcessor();

		/// <summary>
		/// Messages read by the socket thread and not yet dispatched.
		/// </summary>
		private readonly Queue<string> incomingMessages = new Queue<string>();

		private readonly object socketLock = new object();

		private TcpClient client;

		private NetworkStream stream;

		/// <summary>
		/// Counts the connections opened, so that a closed connection's thread can tell that its
		/// results no longer matter.
		/// </summary>
		private int connectionGeneration;

		private HeartbeatController heartbeatController;

		/// <summary>
		/// A login asked for before the connection was open; sent from OnConnected.
		/// </summary>
		private Login pendingLogin;

		private int internalRoomId = -1;

		public SmartfoxSession()
		{
			AddResponseHandler(Logout.Command, OnLogout);
		}

		public string Channel
		{
			get { return "Smartfox"; }
		}

		public bool isConnected { get; private set; }

		public bool isLoggedIn { get; protected set; }

		public bool disposed { get; private set; }

		/// <summary>
		/// The zone logged into or to log into.
		/// </summary>
		public string zone { get; set; }

		public string host { get; private set; }

		public int port { get; private set; }

		/// <summary>
		/// The room the player is in, -1 before the first join. Requests addressed to the current
		/// room are sent to it.
		/// </summary>
		public int roomId
		{
			get
			{
				return internalRoomId;
			}
			set
			{
				int fromRoomId = internalRoomId;
				internalRoomId = value;
				if (fromRoomId != value && joinedNewRoom != null)
				{
					joinedNewRoom(fromRoomId, value);
				}
			}
		}

		public virtual int lobbyId
		{
			get { return DefaultLobbyId; }
		}

		#region Connection

		/// <summary>
		/// Opens the connection in the background. connected (and OnConnected) follow on the
		/// frame thread, or error and disconnected when the server cannot be reached. An open
		/// connection is closed first.
		/// </summary>
		public void Connect(string host, int port)
		{
			if (disposed)
			{
				Singleton<Log>.instance.Error("SmartfoxSession.Connect called on a disposed session, host={0} port={1}", host, port);
				return;
			}
			CloseSocket();

			this.host = host;
			this.port = port;
			TcpClient newClient = new TcpClient();
			int generation;
			lock (socketLock)
			{
				client = newClient;
				generation = ++connectionGeneration;
			}
			Singleton<Log>.instance.Channel(Channel, "Connect host={0} port={1}", host, port);

			Thread thread = new Thread(() => RunConnection(newClient, host, port, generation));
			thread.IsBackground = true;
			thread.Name = "SmartfoxSession";
			thread.Start();
		}

		/// <summary>
		/// The socket thread: connects, then reads until the connection ends. Everything it finds
		/// is handed to the frame thread.
		/// </summary>
		private void RunConnection(TcpClient tcpClient, string host, int port, int generation)
		{
			NetworkStream networkStream;
			try
			{
				tcpClient.Connect(host, port);
				networkStream = tcpClient.GetStream();
			}
			catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
			{
				InvokeForConnection(generation, () => OnConnectFailed(e));
				return;
			}

			lock (socketLock)
			{
				if (generation != connectionGeneration)
				{
					return;
				}
				stream = networkStream;
			}
			InvokeForConnection(generation, OnSocketConnected);

			List<byte> pending = new List<byte>();
			byte[] buffer = new byte[ReadBufferSize];
			try
			{
				while (true)
				{
					int read = networkStream.Read(buffer, 0, buffer.Length);
					if (read <= 0)
					{
						InvokeForConnection(generation, () => OnConnectionLost(DisconnectReason.ServerClosed, null));
						return;
					}
					bool queued = false;
					for (int i = 0; i < read; i++)
					{
						if (buffer[i] != MessageTerminator)
						{
							pending.Add(buffer[i]);
							continue;
						}
						string message = Encoding.UTF8.GetString(pending.ToArray());
						pending.Clear();
						lock (incomingMessages)
						{
							incomingMessages.Enqueue(message);
						}
						queued = true;
					}
					if (queued)
					{
						InvokeForConnection(generation, DispatchIncomingMessages);
					}
				}
			}
			catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
			{
				InvokeForConnection(generation, () => OnConnectionLost(DisconnectReason.SocketError, e));
			}
		}

		/// <summary>
		/// Runs the action on the next frame unless the connection has been replaced or closed by
		/// then.
		/// </summary>
		private void InvokeForConnection(int generation, InvocationHandler action)
		{
			CasinoUtility.InvokeOnNextFrame(this, () =>
			{
				if (!disposed && generation == connectionGeneration)
				{
					action();
				}
			});
		}

		private void OnSocketConnected()
		{
			isConnected = true;
			Singleton<Log>.instance.Channel(Channel, "Connected host={0} port={1}", host, port);
			if (heartbeatController != null)
			{
				heartbeatController.OnConnected();
			}
			if (connected != null)
			{
				connected();
			}
			OnConnected();
		}

		/// <summary>
		/// Runs on the frame thread once the socket is open. The base sends a login asked for
		/// while the connection was opening.
		/// </summary>
		protected virtual void OnConnected()
		{
			if (pendingLogin != null)
			{
				Login login = pendingLogin;
				pendingLogin = null;
				SendMessage(login);
			}
		}

		private void OnConnectFailed(Exception e)
		{
			Singleton<Log>.instance.Error("SmartfoxSession could not connect to host={0} port={1}: {2}", host, port, e.Message);
			CloseSocket();
			if (error != null)
			{
				error(e);
			}
			RaiseDisconnected(DisconnectReason.ConnectFailed, e);
		}

		private void OnConnectionLost(DisconnectReason reason, Exception e)
		{
			// Messages that arrived before the connection ended are still dispatched.
			DispatchIncomingMessages();
			Singleton<Log>.instance.Channel(Channel, "Connection lost host={0} port={1} reason={2}", host, port, reason);
			CloseSocket();
			if (e != null && error != null)
			{
				error(e);
			}
			RaiseDisconnected(reason, e);
		}

		private void RaiseDisconnected(DisconnectReason reason, Exception e)
		{
			bool wasLoggedIn = isLoggedIn;
			isLoggedIn = false;
			if (heartbeatController != null)
			{
				heartbeatController.LoggedOut();
			}
			if (disconnected != null)
			{
				disconnected(reason, e);
			}
			if (wasLoggedIn && loggedOut != null)
			{
				loggedOut();
			}
		}

		/// <summary>
		/// Closes the socket without raising events. The socket thread ends with the closed
		/// socket and its results are ignored.
		/// </summary>
		private void CloseSocket()
		{
			TcpClient oldClient;
			lock (socketLock)
			{
				oldClient = client;
				client = null;
				stream = null;
				connectionGeneration++;
			}
			isConnected = false;
			if (oldClient != null)
			{
				oldClient.Close();
			}
			lock (incomingMessages)
			{
				incomingMessages.Clear();
			}
		}

		#endregion

		#region Sending

		/// <summary>
		/// Writes the request with SmartFoxPacketProducer. A request addressed to the current room
		/// (a negative room id) gets this session's room. Dropped with an error while not
		/// connected.
		/// </summary>
		public void SendMessage(ISmartFoxRequestPacket message)
		{
			if (message.roomId < 0)
			{
				message.roomId = roomId;
			}
			if (heartbeatController != null)
			{
				heartbeatController.OnSendMessage(message);
			}
			// The packet is logged rather than its text, which may hold credentials.
			Singleton<Log>.instance.Channel(Channel, "Send {0} action={1} r={2}", message, message.actionKey, message.roomId);
			WriteMessage(SmartFoxPacketProducer.ConvertPacketToString(message));
		}

		/// <summary>
		/// Sends text already in the wire form.
		/// </summary>
		public void SendMessage(string message)
		{
			if (heartbeatController != null)
			{
				heartbeatController.OnSendMessage(message);
			}
			WriteMessage(message);
		}

		private void WriteMessage(string message)
		{
			NetworkStream networkStream;
			lock (socketLock)
			{
				networkStream = stream;
			}
			if (!isConnected || networkStream == null)
			{
				Singleton<Log>.instance.Error("SmartfoxSession.SendMessage dropped a message while not connected: {0}", message);
				return;
			}
			byte[] text = Encoding.UTF8.GetBytes(message);
			byte[] bytes = new byte[text.Length + 1];
			Buffer.BlockCopy(text, 0, bytes, 0, text.Length);
			bytes[text.Length] = MessageTerminator;
			try
			{
				networkStream.Write(bytes, 0, bytes.Length);
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
				Singleton<Log>.instance.LogException(e, "SmartfoxSession.SendMessage could not write to the socket", "Smartfox", "Network");
				OnConnectionLost(DisconnectReason.SocketError, e);
			}
		}

		#endregion

		#region Receiving

		public void AddResponseHandler(string commandName, ResponseHandler handler)
		{
			ResponseHandler existing;
			responseHandlers.TryGetValue(commandName, out existing);
			responseHandlers[commandName] = existing + handler;
		}

		/// <summary>
		/// Removes one registration of the handler; unknown commands and handlers are ignored.
		/// </summary>
		public void RemoveResponseHandler(string commandName, ResponseHandler handler)
		{
			ResponseHandler existing;
			if (responseHandlers.TryGetValue(commandName, out existing))
			{
				existing -= handler;
				if (existing == null)
				{
					responseHandlers.Remove(commandName);
				}
				else
				{
					responseHandlers[commandName] = existing;
				}
			}
		}

		/// <summary>
		/// Global handlers see every packet, before the handlers of its command.
		/// </summary>
		public void AddGlobalResponseHandler(ResponseHandler handler)
		{
			globalResponseHandler += handler;
		}

		public void RemoveGlobalResponseHandler(ResponseHandler handler)
		{
			globalResponseHandler -= handler;
		}

		/// <summary>
		/// Parses and dispatches the messages read so far, in the order they arrived.
		/// </summary>
		private void DispatchIncomingMessages()
		{
			while (true)
			{
				string message;
				lock (incomingMessages)
				{
					if (incomingMessages.Count == 0)
					{
						return;
					}
					message = incomingMessages.Dequeue();
				}
				if (disposed)
				{
					return;
				}
				if (TestSmartfoxConnection.ShouldDropMessage())
				{
					Singleton<Log>.instance.Channel(Channel, "Test failure rate dropped message: {0}", message);
					continue;
				}
				if (heartbeatController != null)
				{
					heartbeatController.OnIncomingPacketQueued();
				}
				DispatchMessage(message);
			}
		}

		private void DispatchMessage(string message)
		{
			Singleton<Log>.instance.Channel(Channel, "Received {0}", message);
			ISmartFoxPacket packet;
			try
			{
				packet = packetProcessor.Process(message);
			}
			catch (Exception e)
			{
				Singleton<Log>.instance.LogException(e, "SmartfoxSession could not parse message: {0}", message);
				return;
			}
			if (packet == null)
			{
				return;
			}

			string commandName = packet.commandKey;
			try
			{
				if (globalResponseHandler != null)
				{
					globalResponseHandler(commandName, packet);
				}
				ResponseHandler handler;
				if (!string.IsNullOrEmpty(commandName) && responseHandlers.TryGetValue(commandName, out handler))
				{
					handler(commandName, packet);
				}
				else if (globalResponseHandler == null)
				{
					Singleton<Log>.instance.Channel(Channel, "No handler for commandName={0} packet={1}", commandName, packet);
				}
			}
			catch (Exception e)
			{
				Singleton<Log>.instance.LogException(e, "SmartfoxSession handler failed for commandName={0}", commandName);
			}
		}

		#endregion

		#region Login

		/// <summary>
		/// Sends the login for the zone now, or once the connection is open.
		/// </summary>
		public virtual void LogIn(Login loginRequest, string zone)
		{
			this.zone = zone;
			loginRequest.zone = zone;
			if (isConnected)
			{
				SendMessage(loginRequest);
			}
			else
			{
				pendingLogin = loginRequest;
			}
		}

		/// <summary>
		/// Asks the server to log out of the zone; loggedOut is raised when it confirms, or at
		/// once when there is no connection to ask.
		/// </summary>
		public virtual void LogOut()
		{
			pendingLogin = null;
			if (isConnected)
			{
				SendMessage(new LogoutRequest(zone));
			}
			else
			{
				MarkLoggedOut();
			}
		}

		private void OnLogout(string commandName, ISmartFoxPacket packet)
		{
			MarkLoggedOut();
		}

		private void MarkLoggedOut()
		{
			bool wasLoggedIn = isLoggedIn;
			isLoggedIn = false;
			if (heartbeatController != null)
			{
				heartbeatController.LoggedOut();
			}
			Singleton<Log>.instance.Channel(Channel, "Logged out of zone={0}, wasLoggedIn={1}", zone, wasLoggedIn);
			if (loggedOut != null)
			{
				loggedOut();
			}
		}

		/// <summary>
		/// Called by the subclass once its login reply has been accepted: starts the heartbeat
		/// (of the type the levers choose) and raises loggedIn.
		/// </summary>
		protected void FireLoggedInEvent()
		{
			isLoggedIn = true;
			if (heartbeatController == null)
			{
				heartbeatController = HeartbeatControllerFactory.CreateHeartbeatController(this);
			}
			heartbeatController.LoggedIn();
			if (loggedIn != null)
			{
				loggedIn();
			}
		}

		protected void RaiseLoginFailureEvent(string errorMessage)
		{
			Singleton<Log>.instance.Channel(Channel, "Login failed: {0}", errorMessage);
			if (loginFailed != null)
			{
				loginFailed(errorMessage);
			}
		}

		/// <summary>
		/// Raises connectionTimedOut, then drops the silent connection, which raises disconnected
		/// with DisconnectReason.TimedOut.
		/// </summary>
		public void RaiseConnectionTimedOutEvent(bool sessionResuming)
		{
			Singleton<Log>.instance.Channel(Channel, "Connection timed out, sessionResuming={0}", sessionResuming);
			if (connectionTimedOut != null)
			{
				connectionTimedOut(sessionResuming);
			}
			if (isConnected && !disposed)
			{
				OnConnectionLost(DisconnectReason.TimedOut, null);
			}
		}

		/// <summary>
		/// Called by the connection manager when this session becomes the active one.
		/// </summary>
		public virtual void SetSessionActivated()
		{
			Singleton<Log>.instance.Channel(Channel, "Session activated, host={0} port={1}", host, port);
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Closes the connection, stops the heartbeat and drops pending dispatches. A connected
		/// session raises disconnected with DisconnectReason.Graceful.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}
			bool wasConnected = isConnected;
			CloseSocket();
			CasinoUtility.CancelInvokeByRequester(this);
			if (heartbeatController != null)
			{
				heartbeatController.Dispose();
				heartbeatController = null;
			}
			if (wasConnected)
			{
				RaiseDisconnected(DisconnectReason.Graceful, null);
			}
			disposed = true;
			pendingLogin = null;
		}

		#endregion

		public override string ToString()
		{
			return string.Format("[{0}] host={1} port={2} zone={3} roomId={4} connected={5} loggedIn={6}", GetType().Name, host, port, zone, roomId, isConnected, isLoggedIn);
		}

		/// <summary>
		/// The system logout, &lt;body action='logout' r='0'&gt;&lt;logout z='zone'/&gt;&lt;/body&gt;; the
		/// server answers with its own "logout".
		/// </summary>
		private sealed class LogoutRequest : SystemRequestBase
		{
			public override string actionKey
			{
				get { return Logout.Command; }
			}

			public LogoutRequest(string zone)
			{
				this.zone = zone;
			}

			private readonly string zone;

			public override void AppendAsXml(StringBuilder builder)
			{
				builder.AppendFormat("<logout z='{0}'/>", System.Security.SecurityElement.Escape(zone ?? string.Empty));
			}
		}
	}
}
