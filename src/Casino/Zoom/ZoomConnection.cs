using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Wellezo.Casino.Platform.PacketParsing;
using Wellezo.Casino.Platform.Zoom;

namespace Wellezo.Casino.Zoom
{
	/// <summary>
	/// The socket of a Zoom session. Messages go both ways as UTF-8 lines (see ZoomProtocol).
	/// Received lines are parsed on the socket's thread and queued; the events are raised on that
	/// thread too, and the session moves the work to the frame thread.
	/// </summary>
	public class ZoomConnection : IDisposable
	{
		public delegate void ConnectedHandler();

		public delegate void DisconnectedHandler();

		public delegate void IncomingPacketQueuedHandler();

		public delegate void ErrorHandler(Exception e);

		private const int ReadBufferSize = 4096;

		public event ConnectedHandler Connected;

		/// <summary>
		/// The connection ended: closed by the server, or after an error.
		/// </summary>
		public event DisconnectedHandler Disconnected;

		public event IncomingPacketQueuedHandler IncomingPacketQueued;

		public event ErrorHandler Error;

		private readonly object socketLock = new object();

		private readonly Queue<IZoomPacket> incomingPackets = new Queue<IZoomPacket>();

		private readonly ZoomPacketProcessor processor = new ZoomPacketProcessor();

		private TcpClient client;

		private NetworkStream stream;

		private bool disposed;

		/// <summary>
		/// Opens the connection on a background thread; Connected or Error follows. An open
		/// connection is closed first.
		/// </summary>
		public void Connect(string hostname, int port)
		{
			TcpClient newClient = new TcpClient();
			lock (socketLock)
			{
				if (disposed)
				{
					return;
				}
				Close();
				client = newClient;
			}
			Thread thread = new Thread(() => Run(newClient, hostname, port));
			thread.IsBackground = true;
			thread.Name = "ZoomConnection";
			thread.Start();
		}

		private void Run(TcpClient tcpClient, string hostname, int port)
		{
			NetworkStream networkStream;
			try
			{
				tcpClient.Connect(hostname, port);
				networkStream = tcpClient.GetStream();
			}
			catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
			{
				if (IsCurrent(tcpClient))
				{
					RaiseError(e);
				}
				return;
			}
			lock (socketLock)
			{
				if (client != tcpClient)
				{
					return;
				}
				stream = networkStream;
			}
			if (Connected != null)
			{
				Connected();
			}

			List<byte> pending = new List<byte>();
			byte[] buffer = new byte[ReadBufferSize];
			try
			{
				while (true)
				{
					int read = networkStream.Read(buffer, 0, buffer.Length);
					if (read <= 0)
					{
						break;
					}
					bool queued = false;
					for (int i = 0; i < read; i++)
					{
						if (buffer[i] != (byte)ZoomProtocol.MessageTerminator)
						{
							pending.Add(buffer[i]);
							continue;
						}
						queued |= QueueMessage(Encoding.UTF8.GetString(pending.ToArray()));
						pending.Clear();
					}
					if (queued && IncomingPacketQueued != null)
					{
						IncomingPacketQueued();
					}
				}
			}
			catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
			{
				if (IsCurrent(tcpClient))
				{
					RaiseError(e);
				}
			}
			if (IsCurrent(tcpClient) && Disconnected != null)
			{
				Disconnected();
			}
		}

		/// <summary>
		/// Parses one line; lines that are empty or not understood are dropped.
		/// </summary>
		private bool QueueMessage(string message)
		{
			if (message.Trim().Length == 0)
			{
				return false;
			}
			IZoomPacket packet;
			try
			{
				packet = processor.Process(message);
			}
			catch (Exception e)
			{
				Singleton<Log>.instance.LogException(e, "ZoomConnection could not parse message={0}", message);
				return false;
			}
			if (packet == null)
			{
				return false;
			}
			lock (incomingPackets)
			{
				incomingPackets.Enqueue(packet);
			}
			return true;
		}

		/// <summary>
		/// Takes the packets received so far, oldest first.
		/// </summary>
		public IEnumerable<IZoomPacket> GetQueuedPackets()
		{
			lock (incomingPackets)
			{
				IZoomPacket[] packets = incomingPackets.ToArray();
				incomingPackets.Clear();
				return packets;
			}
		}

		public void SendMessage(ZoomRequestPacket message)
		{
			SendMessage(message.ToString());
		}

		public void SendMessage(string message)
		{
			NetworkStream networkStream;
			lock (socketLock)
			{
				networkStream = stream;
			}
			if (networkStream == null)
			{
				Singleton<Log>.instance.Error("ZoomConnection.SendMessage dropped a message while not connected: {0}", message);
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(message + ZoomProtocol.MessageTerminator);
			try
			{
				networkStream.Write(bytes, 0, bytes.Length);
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
				RaiseError(e);
			}
		}

		private bool IsCurrent(TcpClient tcpClient)
		{
			lock (socketLock)
			{
				return !disposed && client == tcpClient;
			}
		}

		private void RaiseError(Exception e)
		{
			if (Error != null)
			{
				Error(e);
			}
		}

		/// <summary>
		/// Must be called with socketLock held.
		/// </summary>
		private void Close()
		{
			if (client != null)
			{
				client.Close();
			}
			client = null;
			stream = null;
		}

		/// <summary>
		/// Closes the socket; no events follow.
		/// </summary>
		public void Dispose()
		{
			lock (socketLock)
			{
				disposed = true;
				Close();
			}
			lock (incomingPackets)
			{
				incomingPackets.Clear();
			}
		}
	}
}
