using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Tests.Smartfox
{
    /// <summary>
    /// The Smartfox tests share the engine's frames and the packet maps, so they run alone.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class SmartfoxCollection
    {
        public const string Name = "Smartfox";
    }

    /// <summary>
    /// A game server stand-in for one test: listens on 127.0.0.1, takes one client, and reads and
    /// writes messages ended by the given terminator.
    /// </summary>
    public sealed class SocketPeer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly byte terminator;
        private TcpClient client;
        private NetworkStream stream;

        public SocketPeer(byte terminator)
        {
            this.terminator = terminator;
            listener.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Accept()
        {
            client = listener.AcceptTcpClient();
            client.ReceiveTimeout = 10000;
            stream = client.GetStream();
        }

        public string ReadMessage()
        {
            var bytes = new System.Collections.Generic.List<byte>();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0 || b == terminator)
                {
                    return Encoding.UTF8.GetString(bytes.ToArray());
                }
                bytes.Add((byte)b);
            }
        }

        public void Write(string message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            stream.Write(bytes, 0, bytes.Length);
            stream.WriteByte(terminator);
        }

        public void Dispose()
        {
            if (client != null)
            {
                client.Close();
            }
            listener.Stop();
        }
    }
}
