/*
 * Connects HierarchyManager to a TCP server on port 9001. Each received line is logged and handed
 * to the manager as a driver command, replies are broadcast to every connected client, and a
 * closed connection restarts the manager's wait for a driver.
 */
using UnityEngine;

public class HierarchySocketCommunicationServer : IHierarchySocketCommunication
{
    HierarchyManager manager;
    TCPSocketServer server;

    int port = 9001;
    /// <summary>
    /// Passed to Listen as the backlog of pending connections; accepted clients are not counted
    /// against it.
    /// </summary>
    int maxConnections = 1;

    public HierarchySocketCommunicationServer(HierarchyManager manager)
    {
        this.manager = manager;

        server = new TCPSocketServer(port, maxConnections);
        server.messageListener += Log;
        server.messageListener += SocketRead;
        server.connectionClosed += SocketClosed;
        server.Start();
    }

    void SocketRead(string message)
    {
        manager.ParseDriverCommand(message);
    }

    void SocketClosed(TCPSocketServer.TcpClientData clientData)
    {
        manager.LookForConnections();
    }

    public void SocketWrite(string message)
    {
        Log("Sending: " + message);
        server.Broadcast(message);
    }

    void Log(string s)
    {
        Debug.LogWarning("On Hierarchy Socket Communication: " + s);
    }

    public bool IsSocketActive(){
        return server.ConnectedClients() > 0;
    }

    public void Close()
    {
        server.Stop();
        server = null;
    }

}
