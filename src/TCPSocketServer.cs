using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class TCPSocketServer
{
	public class TcpClientData
	{
	    public const int BufferSize = 1024;
	    public Socket workSocket;
	    public byte[] buffer = new byte[BufferSize];
	    public StringBuilder sb = new StringBuilder();
	}

    private List<TcpClientData> clients = new List<TcpClientData>();
    private List<TcpClientData> clientsToRemove = new List<TcpClientData>();

	private Socket listener;
	private int port;
	private int maxConnections;
    private bool isAlive;

    public delegate void ConnectionCompletedHandler(TcpClientData client);
    public event ConnectionCompletedHandler connectionCompleted;

    public delegate void ConnectionClosedHandler(TcpClientData closedClient);
    public event ConnectionClosedHandler connectionClosed;
	
    public delegate void MessageHandler(string message);
	public event MessageHandler messageListener;

	public TCPSocketServer(int port, int maxConnections)
	{
		this.port = port;
		this.maxConnections = maxConnections;
	}

    public int ConnectedClients()
    {
        return clients.Count;
    }

	public void Start()
	{
        IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, this.port);
		listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		listener.Bind(localEndPoint);
		listener.Listen(maxConnections);
        isAlive = true;
		ListenForNewConnections(listener);
	}

    public void Stop()
    {
        isAlive = false;
        //the listener first, so that the port is free even if a client is leaving meanwhile
        listener.Close();
        listener = null;
        foreach (TcpClientData c in clients)
        {
            c.workSocket.Close();
        }
        clients = new List<TcpClientData>();
    }

    public void Broadcast(string data)
    {
        foreach (TcpClientData c in clients)
        {
            Send(c, data);
        }
        CleanClientList();
    }

    public void Send(TcpClientData client, string data)
    {
        if (client == null)
        {
            return;
        }

        if (client.workSocket == null || !client.workSocket.Connected)
        {
            RemoveClient(client);
            return;
        }
        
        Send(client.workSocket, data);
    }

	private void ListenForNewConnections(Socket listener)
	{
		try
		{
            listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);
        }
		catch(Exception e)
		{
			Debug.LogException(e);
        }
    }

    private void AcceptCallback(IAsyncResult ar)
    {
        Socket listener = (Socket)ar.AsyncState;
        if (!isAlive)
        {
            //Stop closed the listener, which ends the pending accept
            return;
        }
        Socket handler = listener.EndAccept(ar);
        
        //create the state object
        TcpClientData client = new TcpClientData();
        client.workSocket = handler;
        //listed before its first read, so that the reply to a command sent at once reaches it
        clients.Add(client);
        handler.BeginReceive(client.buffer, 0, TcpClientData.BufferSize, 0, new AsyncCallback(ReadCallback), client);
        if (connectionCompleted != null)
        {
            connectionCompleted(client);
        }
        ListenForNewConnections(listener);
    }


    private void ReadCallback(IAsyncResult ar)
    {
        char messageSeparator = '\n';

        //retrieve the state object and the handler socket from the asynchronous state object.
        TcpClientData client = (TcpClientData)ar.AsyncState;
        Socket handler = client.workSocket;
        int bytesRead = 0;
        try
        {
            bytesRead = handler.EndReceive(ar);
        }
        catch (Exception)
        {
            //the socket was closed here (Stop, or a send found it disconnected) or reset by the
            //client: the client is gone, as when it closes
        }
        if (bytesRead > 0)
        {
            client.sb.Append(Encoding.ASCII.GetString(client.buffer, 0, bytesRead));
            string content = client.sb.ToString();
            int endMessageIndex = content.IndexOf(messageSeparator);
            while (endMessageIndex >= 0)
            {
                if (messageListener != null)
                {
                    messageListener(content.Substring(0, endMessageIndex));
                }
                content = content.Substring(endMessageIndex + 1);
                endMessageIndex = content.IndexOf(messageSeparator);
            }
            client.sb = new StringBuilder(content);

            //wait for next message
            client.buffer = new byte[TcpClientData.BufferSize];
            handler.BeginReceive(client.buffer, 0, TcpClientData.BufferSize, 0, new AsyncCallback(ReadCallback), client);
        }
        else
        {
            RemoveClientImmediate(client);
        }
    }

	private void Send(Socket handler, string data)
	{
		if (handler == null || !handler.Connected)
		{
			return;
		}
		
		char messageSeparator = '\n';
		//convert the string data to byte array using ASCII encoding
		byte[] byteData = Encoding.ASCII.GetBytes(data + messageSeparator);
		
		//begin sending the data to the remote device.
		handler.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendCallback), handler);
	}

    private void SendCallback(IAsyncResult ar)
    {
        try
        {
            //retrieve the socket from the state object.
            Socket handler = (Socket)ar.AsyncState;
            
            //complete sending the data to the remote device.
            handler.EndSend(ar);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void CleanClientList()
    {
        foreach (TcpClientData c in clientsToRemove)
        {
            RemoveClientImmediate(c);
        }
        clientsToRemove.Clear();
    }

    private void RemoveClientImmediate(TcpClientData client)
    {
        if (clients.Contains(client))
        {
            clients.Remove(client);
            client.workSocket.Close();
            client.workSocket = null;
        }
    }

    private void RemoveClient(TcpClientData client)
    {
        if (connectionClosed != null)
        {
            connectionClosed(client);
        }
        clientsToRemove.Add(client);
    }
}
