using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Platform.PacketParsing;
using Wellezo.Casino.Platform.Zoom;

namespace Wellezo.Casino.Zoom
{

	/// <summary>
	/// Zoom session.
	/// </summary>
	public class ZoomSession : IDisposable
	{
		/// <summary>
		/// The channel.
		/// </summary>
		public static string Channel = "Zoom";

		/// <summary>
		/// Connected Handler.
		/// </summary>
		public delegate void ConnectedHandler();
		/// <summary>
		/// Disconnected handler.
		/// </summary>
		public delegate void DisconnectedHandler();
		/// <summary>
		/// Error handler.
		/// </summary>
		public delegate void ErrorHandler( Exception e );
		/// <summary>
		/// Response handler.
		/// </summary>
		public delegate void  ResponseHandler( string commandKey, IZoomPacket packet);

		/// <summary>
		/// Occurs when connected.
		/// </summary>
		public event ConnectedHandler connected;
		/// <summary>
		/// Occurs when disconnected.
		/// </summary>
		public event DisconnectedHandler disconnected;
		/// <summary>
		/// Occurs when error.
		/// </summary>
		public event ErrorHandler error;
		/// <summary>
		/// Occurs when global packet received.
		/// </summary>
		private event ResponseHandler globalPacketReceived;

		/// <summary>
		/// The Zoom connection.
		/// </summary>
		private ZoomConnection connection;
		/// <summary>
		/// Gets a value indicating whether this instance is connected.
		/// </summary>
		/// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
		public bool isConnected { get; protected set; }
		/// <summary>
		/// The response handler table.
		/// </summary>
		private Dictionary<string, ResponseHandler> responseHandlerTable;

		/// <summary>
		/// The string id of the heartbeat task
		/// </summary>
		private string heartbeatId;

		/// <summary>
		/// The lock object.
		/// </summary>
		private object lockObject;

		/// <summary>
		/// The packet keys to ignore.
		/// </summary>
		private List<string> packetKeysToIgnore;

		/// <summary>
		/// Initializes a new instance of the <see cref="Wellezo.Casino.Zoom.ZoomSession"/> class.
		/// </summary>
		public ZoomSession()
		{
			connection = new ZoomConnection();
			responseHandlerTable = new Dictionary<string, ResponseHandler>();
			isConnected = false;
			AddZoomConnectionHandlers();
			this.lockObject = new object();

			this.packetKeysToIgnore = new List<string>();
			// Packets with these command keys are dropped in RoutePacket.
			this.packetKeysToIgnore.Add( "ping" );
		}

		/// <summary>
		/// Adds the Zoom connection handlers.
		/// </summary>
		private void AddZoomConnectionHandlers()
		{
			if( connection != null )
			{
				connection.Connected += OnConnected;
				connection.Disconnected += OnDisconnected;
				connection.IncomingPacketQueued += OnIncomingPacketQueued;
				connection.Error += OnError;
			}
		}

		/// <summary>
		/// Removes the Zoom connection handlers.
		/// </summary>
		private void RemoveZoomConnectionHandlers()
		{
			if( connection != null )
			{
				connection.Connected -= OnConnected;
				connection.Disconnected -= OnDisconnected;
				connection.IncomingPacketQueued -= OnIncomingPacketQueued;
				connection.Error -= OnError;
			}
		}

		/// <summary>
		/// Rebuilds the Zoom connection.
		/// </summary>
		public void RebuildZoomConnection()
		{
			// Detach first so the old connection's events can no longer reach this session. The
			// new connection starts out disconnected.
			RemoveZoomConnectionHandlers();
			if( connection != null )
			{
				connection.Dispose();
				connection = null;
			}
			isConnected = false;
			connection = new ZoomConnection();
			AddZoomConnectionHandlers();
		}

		/// <summary>
		/// Sends the message .
		/// </summary>
		/// <param name="message">Message.</param>
		public void SendMessage( ZoomRequestPacket message )
		{
			// While disconnected the message is dropped, not queued.
			if( isConnected )
			{
				connection.SendMessage( message );
			}
		}

		/// <summary>
		/// Send a Zoom message in the form of a json string.
		/// </summary>
		/// <param name="message">Message.</param>
		public void SendMessage( string message )
		{
			if (isConnected)
			{
				connection.SendMessage(message);
			}
		}

		/// <summary>
		/// Adds the key-handler pair to the response handler table.
		/// </summary>
		/// <param name="commandKeys">Command keys.</param>
		/// <param name="handler">Handler.</param>
		public void AddResponseHandler( string[] commandKeys, ResponseHandler handler )
		{
			foreach( string commandKey in commandKeys )
			{
				AddResponseHandler( commandKey, handler );
			}
		}

		/// <summary>
		/// Adds the key-handler pair to the response handler table.
		/// </summary>
		/// <param name="commandKey">Command key.</param>
		/// <param name="handler">Handler.</param>
		public void AddResponseHandler( string commandKey, ResponseHandler handler )
		{
			// Handlers for one key are combined into a multicast delegate. Adding the same handler
			// twice makes it run twice per packet.
			if( responseHandlerTable.ContainsKey( commandKey ) )
			{
				responseHandlerTable[commandKey] += handler;
			}
			else
			{
				responseHandlerTable[commandKey] = handler;
			}
		}

		/// <summary>
		/// Adds a global response handler to the Zoom
		/// </summary>
		public void AddGlobalResponseHandler( ResponseHandler handler )
		{
			globalPacketReceived += handler;
		}

		/// <summary>
		/// Removes the key-handler pair to the response handler table.
		/// </summary>
		/// <param name="commandKeys">Command keys.</param>
		/// <param name="handler">Handler.</param>
		public void RemoveResponseHandler( string[] commandKeys, ResponseHandler handler )
		{
			foreach( string commandKey in commandKeys )
			{
				RemoveResponseHandler( commandKey, handler );
			}
		}

		/// <summary>
		/// Removes the key-handler pair to the response handler table.
		/// </summary>
		/// <param name="commandKey">Command key.</param>
		/// <param name="handler">Handler.</param>
		public void RemoveResponseHandler( string commandKey, ResponseHandler handler )
		{
			if( responseHandlerTable.ContainsKey( commandKey ) )
			{
				// Unknown keys and handlers that were never added leave the table unchanged.
				responseHandlerTable[commandKey] -= handler;
			}
		}

		/// <summary>
		/// Removes a global response handler from the Zoom
		/// </summary>
		public void RemoveGlobalResponseHandler( ResponseHandler handler )
		{
			globalPacketReceived -= handler;
		}

		/// <summary>
		/// Timeouts the alert.
		/// </summary>
		public void TimeoutAlert()
		{
			// OnDisconnected itself defers the disconnected event, so subscribers hear of the
			// timeout one deferral after isConnected turns false.
			CasinoUtility.InvokeOnNextFrame( this, OnDisconnected );
		}

		/// <summary>
		/// Connect to the specified Zoom server.
		/// </summary>
		/// <param name="hostname">Hostname.</param>
		/// <param name="port">Port.</param>
		public void Connect( string hostname, int port )
		{
			connection.Connect( hostname, port );
		}

		/// <summary>
		/// On connect, invoke Zoom.connect.
		/// </summary>
		protected virtual void OnConnected()
		{
			// Set immediately rather than deferred, so SendMessage already works before connected
			// subscribers run.
			isConnected = true;
			if( connected != null )
			{
				CasinoUtility.InvokeOnNextFrame( this, 
					delegate()
					{
						// Checked again inside the delegate because every subscriber may have
						// unsubscribed between scheduling and the next frame.
						if( connected != null )
						{
							connected();
						}
					} );
			}
		}

		/// <summary>
		/// On disconnect, invoke Zoom.disconnect.
		/// </summary>
		protected virtual void OnDisconnected()
		{
			isConnected = false;
			if( disconnected != null )
			{
				CasinoUtility.InvokeOnNextFrame( this, 
					delegate()
					{
						if( disconnected != null )
						{
							disconnected();
						}
					} );
			}
		}

		/// <summary>
		/// On incoming packet queued, dequeue packets and route messages.
		/// </summary>
		private void OnIncomingPacketQueued()
		{
			// The lock keeps two drains of the connection queue from running at once, so packets
			// are scheduled in the order they were dequeued.
			lock( this.lockObject )
			{
				// Packets are added to the queue faster than they are removed 
				// which makes removal have a race condition, use global invoke
				foreach( IZoomPacket packet in connection.GetQueuedPackets() )
				{
					// Copy to a local so each deferred delegate captures its own packet. Under
					// older C# rules the foreach variable is shared by all iterations, and every
					// delegate would then route the last packet.
					IZoomPacket localPacket = packet;
					CasinoUtility.InvokeOnNextFrame( this, 
						delegate()
						{
							RoutePacket( localPacket );
						} );
				}
			}

		}

		/// <summary>
		/// Routes the packet.
		/// </summary>
		/// <param name="packet">Packet.</param>
		private void RoutePacket( IZoomPacket packet )
		{
			Log.instance.Channel(Channel, "Routing Packet: " + packet.ToString() );

			// Ignored keys, ping by default, reach neither global nor keyed handlers, though they
			// are still logged above.
			if( this.packetKeysToIgnore.Contains( packet.commandKey ) )
			{
				Log.instance.Channel( Channel, "We are intentionally ignoring packets with command key {0}. Not routing", new object[] { packet.commandKey } );
				return;
			}

			bool isHandled = false;

			// Global handlers run before key-specific handlers and see every packet that is not
			// ignored.
			if( globalPacketReceived != null )
			{
				this.globalPacketReceived.Invoke( packet.commandKey, packet );
				isHandled = true;
			}

			// A key stays in the table after its last handler is removed and then holds null, so
			// both presence and null are checked before invoking.
			if( this.responseHandlerTable.ContainsKey( packet.commandKey ) && ( this.responseHandlerTable[ packet.commandKey ] != null ) )
			{
				ResponseHandler responseHandler = this.responseHandlerTable[ packet.commandKey ];
				responseHandler.Invoke( packet.commandKey, packet );
				isHandled = true;
			}
			else if( ! isHandled )
			{
			}
		}

		/// <summary>
		/// On error, invoke Zoom.error.
		/// </summary>
		/// <param name="exception">Exception.</param>
		private void OnError( Exception exception )
		{
			if( error != null )
			{
				CasinoUtility.InvokeOnNextFrame( this, 
					delegate()
					{					
						if( error != null )
						{
							error( exception );
						}
					} );
			}
			// The exception is logged even when no error subscriber exists.
			CasinoUtility.InvokeOnNextFrame( this, 
				delegate()
				{
					Log.instance.LogException( exception, "Zoom encountered an unrecoverable exception", "Zoom", "Network" );
				} );
		}
		#region IDisposable implementation

		/// <summary>
		/// Releases the connection and pending invocations.
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
		}
		
		/// <summary>
		/// Dispose the specified disposing.
		/// </summary>
		/// <param name="disposing">If set to <c>true</c> disposing.</param>
		private void Dispose( bool disposing )
		{
			
			// Cancel calls deferred under this session first, so no packet routing or event
			// callback runs after disposal.
			CasinoUtility.CancelInvokeByRequester( this );

			RemoveZoomConnectionHandlers();
			if( connection != null )
			{
				connection.Dispose();
				connection = null;
			}
			isConnected = false;
		}

		#endregion
	}
}
