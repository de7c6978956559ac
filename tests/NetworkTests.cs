/*
 * Exercises PSocketServer and PSocketClient over loopback TCP: each test starts a server on its
 * own port with an echoing handler, connects a TcpClient, and checks echoing, idle polls, how
 * connections end, stopping, discovery and the byte order of writes. The server raises
 * ClientConnected to get a handler for each socket and ClientDisconnected when one goes, and the
 * test keeps both in fields. Dispose stops the server after every test and waits until it has
 * stopped.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.Jallalia.NetworkShared;
using Xunit;

namespace com.Jallalia.MediaBridge.Tests
{
    /// <summary>
    /// Runs only inside the private network namespace of ./sandbox: the server joins its discovery
    /// group.
    /// </summary>
    public class NetworkTests : IDisposable
    {
        /// <summary>
        /// Echoes what it receives and counts the quiet polls; Answer is what MessagePending returns.
        /// </summary>
        class EchoClient : PSocketClient
        {
            public int Idles;
            public bool Answer = true;

            public EchoClient(PSocketServer server, Socket socket) : base(server, socket)
            {
            }

            /// <summary>
            /// Counts each quiet poll; returning true keeps the connection open.
            /// </summary>
            public override bool Idle()
            {
                Idles++;
                return true;
            }

            public override bool MessagePending()
            {
                // Sized from Available, so it reads what is waiting and sends back exactly as many
                // bytes as were received.
                byte[] buffer = new byte[client.Available];
                client.Send(buffer, client.Receive(buffer), SocketFlags.None);
                return Answer;
            }
        }

        PSocketServer server;
        EchoClient handler;
        PSocketClient disconnected;

        /// <summary>
        /// Tries up to 100 times 50 ms apart, about five seconds, then asserts, so an unmet
        /// condition fails the test instead of hanging it.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        TcpClient Connect(int port, bool giveHandler)
        {
            // Set before the server starts so handlers poll every 50 ms and the tests stay short.
            PSocketClient.PollInterval = 50;
            server = new PSocketServer("test", port);
            server.ClientConnected += delegate(PSocketServer s, Socket socket)
            {
                // Returning null refuses the socket, and the server closes it.
                return giveHandler ? handler = new EchoClient(s, socket) : null;
            };
            server.ClientDisconnected += delegate(PSocketClient c) { disconnected = c; };
            server.Start();
            // Start does not wait for the listener, so the connect waits until the server no
            // longer reports Stopped.
            do
                Thread.Sleep(100);
            while (server.Stopped);
            TcpClient tcp = new TcpClient("127.0.0.1", port);
            // A five-second read timeout turns a missing reply into an exception instead of a
            // hang.
            tcp.ReceiveTimeout = 5000;
            return tcp;
        }

        static string Echo(TcpClient tcp, string text)
        {
            // ASCII gives one byte per character, so text.Length bytes go out and the same count
            // is read back.
            tcp.GetStream().Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
            return Encoding.ASCII.GetString(new BinaryReader(tcp.GetStream()).ReadBytes(text.Length));
        }

        public void Dispose()
        {
            server.Stop();
            WaitFor(() => server.Stopped);
        }

        [Fact]
        public void ServerHandsEachConnectionToItsHandlerUntilThePeerCloses()
        {
            TcpClient tcp = Connect(18101, true);
            Assert.Equal("ping", Echo(tcp, "ping"));
            Assert.Contains(handler, server.clients.ToArray());
            WaitFor(() => handler.Idles > 0);
            tcp.Close();
            // Closing the peer raises ClientDisconnected with this handler and removes it from the
            // client list.
            WaitFor(() => disconnected == handler);
            Assert.Empty(server.clients);
        }

        [Fact]
        public void HandlerAnsweringFalseIsDroppedAndClosed()
        {
            TcpClient tcp = Connect(18102, true);
            WaitFor(() => handler != null);
            handler.Answer = false;
            // The echo still arrives because MessagePending sends before answering false; only
            // then is the client dropped.
            Assert.Equal("bye", Echo(tcp, "bye"));
            WaitFor(() => disconnected == handler);
            Assert.Empty(server.clients);
            // A read of 0 bytes means the server has closed its end.
            Assert.Equal(0, tcp.GetStream().Read(new byte[1], 0, 1));
        }

        [Fact]
        public void NullHandlerClosesTheConnection()
        {
            TcpClient tcp = Connect(18103, false);
            Assert.Equal(0, tcp.GetStream().Read(new byte[1], 0, 1));
            Assert.Empty(server.clients);
        }

        [Fact]
        public void StopClosesClientsAndListener()
        {
            TcpClient tcp = Connect(18104, true);
            Assert.Equal("x", Echo(tcp, "x"));
            // Running turns false at once, but Stopped only once the listener has closed, hence
            // the wait before checking that connections are refused.
            server.Stop();
            Assert.False(server.Running);
            Assert.Equal(0, tcp.GetStream().Read(new byte[1], 0, 1));
            WaitFor(() => server.Stopped);
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 18104));
        }

        [Fact]
        public void DiscoveryRequestIsAnsweredOnTheGroup()
        {
            Connect(18105, true);
            // The answer names the server, the host and the port, as "S.test", host name, 18105.
            Assert.Equal(String.Format("S.test {0} 18105", Dns.GetHostName()), Examples.NetworkExample.Discover());
        }

        [Fact]
        public void WritesAreLittleEndianAndAddressNamesThePeer()
        {
            TcpClient tcp = Connect(18106, true);
            WaitFor(() => handler != null);
            // Writes are little endian: 0x1234 arrives as 34 12 and 0x12345678 as 78 56 34 12;
            // AddressString is the peer's address and port, here the test client's local endpoint.
            handler.Write((short)0x1234);
            handler.Write(0x12345678);
            Assert.Equal(new byte[] { 0x34, 0x12, 0x78, 0x56, 0x34, 0x12 }, new BinaryReader(tcp.GetStream()).ReadBytes(6));
            Assert.Equal("127.0.0.1:" + ((IPEndPoint)tcp.Client.LocalEndPoint).Port, handler.AddressString);
        }
    }
}
