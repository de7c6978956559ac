/*
 * Runs PSocketServer against itself: the server's ClientConnected handler wraps each socket in a
 * ShoutClient, and Run waits for the server to come up, sends one ASCII message over TCP, reads
 * the answer as a 32-bit length then that many bytes, sends a multicast discovery query and stops
 * the server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.Jallalia.NetworkShared;

namespace Examples
{
    public static class NetworkExample
    {
        /// <summary>
        /// The example's own handler: answers each message with its length and its text in capitals.
        /// </summary>
        class ShoutClient : PSocketClient
        {
            public ShoutClient(PSocketServer server, Socket socket) : base(server, socket)
            {
            }

            public override bool Idle()
            {
                return true;
            }

            /// <summary>
            /// Takes whatever bytes are Available in one Receive, writes their count through the
            /// base Write, then sends the text upper-cased; "hello bridge" gives 12 and "HELLO
            /// BRIDGE".
            /// </summary>
            public override bool MessagePending()
            {
                byte[] buffer = new byte[client.Available];
                int count = client.Receive(buffer);
                Write(count);
                client.Send(Encoding.ASCII.GetBytes(Encoding.ASCII.GetString(buffer, 0, count).ToUpper()));
                return true;
            }
        }

        public static void Run(int port)
        {
            PSocketServer server = new PSocketServer("example", port);
            server.ClientConnected += delegate(PSocketServer s, Socket socket)
            {
                PSocketClient client = new ShoutClient(s, socket);
                Console.WriteLine("connected: {0}", client.AddressString);
                return client;
            };
            server.ClientDisconnected += delegate(PSocketClient client)
            {
                Console.WriteLine("disconnected: {0}", client.AddressString);
            };
            server.Start();
            // Polls every 100 ms until Stopped is false, so the TCP connect below is made only
            // once the server reports it is running.
            do
                Thread.Sleep(100);
            while (server.Stopped);

            using (TcpClient tcp = new TcpClient("127.0.0.1", port))
            {
                BinaryReader reader = new BinaryReader(tcp.GetStream());
                byte[] message = Encoding.ASCII.GetBytes("hello bridge");
                tcp.GetStream().Write(message, 0, message.Length);
                int length = reader.ReadInt32();
                Console.WriteLine("answer: {0} {1}", length, Encoding.ASCII.GetString(reader.ReadBytes(length)));
            }

            Console.WriteLine("discovery: {0}", Discover());

            server.Stop();
            while (!server.Stopped)
                Thread.Sleep(100);
            Console.WriteLine("Stopped");
        }

        /// <summary>
        /// Asks the discovery group for servers ('C') and returns the first server's reply.
        /// </summary>
        public static string Discover()
        {
            IPAddress group = IPAddress.Parse("239.9.5.75");
            using (UdpClient udp = new UdpClient())
            {
                // ReuseAddress lets this socket bind port 8910 even when another socket on the
                // machine is already bound to it.
                udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udp.Client.Bind(new IPEndPoint(IPAddress.Any, 8910));
                udp.JoinMulticastGroup(group);
                udp.Client.ReceiveTimeout = 5000;

                MemoryStream request = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(request);
                // The request is the Int32 1 then 'C', which BinaryWriter's default UTF-8 encoding
                // writes as one byte: 5 bytes in all, read back as length 1 and text "C".
                writer.Write(1);
                writer.Write('C');
                udp.Send(request.ToArray(), (int)request.Length, new IPEndPoint(group, 8910));

                // Datagrams that do not start with "S." are skipped, such as this request's own
                // copy if it loops back; if no reply comes, Receive throws SocketException after
                // the 5000 ms timeout.
                while (true)
                {
                    IPEndPoint from = null;
                    BinaryReader reader = new BinaryReader(new MemoryStream(udp.Receive(ref from)));
                    string reply = new string(reader.ReadChars(reader.ReadInt32()));
                    if (reply.StartsWith("S."))
                        return reply;
                }
            }
        }
    }
}
