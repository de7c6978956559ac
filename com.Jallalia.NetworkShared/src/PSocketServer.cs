/*
 * Runs a TCP server together with a multicast discovery responder, each on its own thread. The
 * listen thread accepts sockets and passes each one to the ClientConnected handler. If that
 * handler returns a client, the client is added to the shared list and started; if it returns
 * null, the socket is closed. Clients report back through ClientDisconnect, which raises
 * ClientDisconnected and removes them from the list. The discovery thread answers datagrams that
 * begin with 'C' by sending the server type, host name and port to the multicast group. Stop only
 * clears the run flag. Both threads notice within about a second, close their sockets, and the
 * listen thread then sets Stopped.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;

namespace com.Jallalia.NetworkShared
{
	#region Events

	/// <summary>
	/// A handler returns null to reject the socket; a non-null client is added to the list and
	/// started.
	/// </summary>
	public delegate PSocketClient	ClientConnected(PSocketServer server,Socket socket);
	public delegate void			ClientDisconnected(PSocketClient client);

	#endregion

	public class PSocketServer
	{
		#region Events

		public event ClientConnected	ClientConnected;
		public event ClientDisconnected	ClientDisconnected;

		#endregion

		#region Fields

		string   						type;
		string							hostname;
		int								port;
		
		Socket							listener;
		Socket							multicaster;
		Socket							multicastSender;

		Thread							listenThread;
		Thread							multicastListenThread;

		bool							isStopped;
		/// <summary>
		/// Read by both server threads and by every client's Running property, so clearing it winds
		/// everything down.
		/// </summary>
		bool							shouldRun;

		#endregion
		
		#region Main class

		/// <summary>
		/// Always locked when modified, because client threads remove themselves from other
		/// threads.
		/// </summary>
		public ArrayList				clients;

		public bool Running
		{
			get { return shouldRun; }
		}

		public bool Stopped
		{
			get { return isStopped; }
		}

		public int Port { get { return port; } set { port = value; } }

		public void Start()
		{
			Trace.WriteLine("Creating both sockets","Network");
			
			CreateSockets();

			Trace.WriteLine("Created sockets","Network");

			listenThread = new Thread(new ThreadStart(this.ListenThreadRunner));
			multicastListenThread = new Thread(new ThreadStart(this.MulticastListenThreadRunner));

			// Set before either thread starts; otherwise their loops would see false and exit at
			// once.
			shouldRun = true;
		
			Trace.WriteLine("Listen thread created, now starting","Network");
			listenThread.Start();
			Trace.WriteLine("Listen thread started","Network");
			
			Trace.WriteLine("Autodiscover thread created, now started","Network");
			multicastListenThread.Start();
			Trace.WriteLine("Autodiscover thread started","Network");

		}

		public void Stop()
		{
			// Does not wait; check Stopped to know when the listen thread has closed every socket.
			shouldRun = false;
		}

		public void ClientDisconnect(PSocketClient client)
		{
			// Copying the delegate first keeps it from becoming null between the check and the
			// call.
			ClientDisconnected handler = ClientDisconnected;
			if(handler != null)
			{
				handler.Invoke(client);
			}

			lock(clients)
			{
				clients.Remove(client);
			}
		}

		#endregion

		#region Helper Class Methods

		/// <summary>Create both a multicast and listening listening ports</summary>
		public void CreateSockets()
		{
			//create the main listener
			listener = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp); 
			listener.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReuseAddress,1);
			listener.Bind(new IPEndPoint(IPAddress.Any, port));            

			//create the multicaster and respondser
			IPAddress mc_addr = IPAddress.Parse("239.9.5.75");

			multicaster = new Socket(AddressFamily.InterNetwork,SocketType.Dgram,ProtocolType.Udp);
			multicaster.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReuseAddress,1);
			IPEndPoint mc_ipEndPoint = new IPEndPoint(mc_addr, 8910);
			try
			{
				// If binding the discovery port fails, the error is traced and the socket is
				// connected to the group endpoint instead.
				multicaster.Bind(new IPEndPoint(IPAddress.Any,8910));
			}
			catch(Exception e)
			{
				Trace.WriteLine(e.Message,"Network");
				multicaster.Connect(mc_ipEndPoint);
			}

			try
			{
				// Joins the group on any interface. Loopback lets a client on this machine hear
				// replies, and the TTL of 15 sets how many router hops they may cross.
				multicaster.SetSocketOption(SocketOptionLevel.IP,SocketOptionName.AddMembership,new MulticastOption(mc_addr, IPAddress.Any)); 
				multicaster.SetSocketOption(SocketOptionLevel.IP,SocketOptionName.MulticastLoopback, 1);
				multicaster.SetSocketOption(SocketOptionLevel.IP,SocketOptionName.MulticastTimeToLive, 15);
	
				// Replies go out on this separate socket; if anything in this block throws, it
				// stays null, which is why shutdown checks it.
				multicastSender = new Socket(AddressFamily.InterNetwork,SocketType.Dgram,ProtocolType.Udp);
				multicastSender.Connect(mc_ipEndPoint);
			}
			catch(Exception e)
			{
				Trace.WriteLine(String.Format("Could not start multicaster ({0})",e));
			}
		}

		public PSocketServer(string type,int port)
		{
			clients	  = new ArrayList();
			hostname  = Dns.GetHostName();
			this.port = port;
			this.type = type;
			isStopped = true;
		}

		/// <summary>Run thread to handle multicast requests</summary>
		private void MulticastListenThreadRunner()
		{
			IPEndPoint mc_listen_ipEndPoint = new IPEndPoint(IPAddress.Parse("239.9.5.75"), 8910);

			while(shouldRun)
			{
				// The timeout is 1,000,000 microseconds, so shouldRun is rechecked every second.
				if (multicaster.Poll(1000000,SelectMode.SelectRead)) //check once a second
				{
					try
					{
						byte[] bincoming = new byte[1024];

						multicaster.Receive(bincoming);
						using(MemoryStream payloadMs = new MemoryStream(bincoming,0,1024,true))
						{
							using(BinaryReader b = new BinaryReader(payloadMs))
							{
								// The request is a 32-bit length followed by that many characters,
								// at most what the buffer holds; a request starting with C asks for
								// the server's details.
								int length = b.ReadInt32();
								// The length is clamped to the bytes left in the 1024-byte buffer,
								// so a large length prefix cannot read past it.
								char[] data = b.ReadChars(Math.Min(length, (int)(payloadMs.Length - payloadMs.Position)));
								string inPayload = new string(data);
								Console.WriteLine(inPayload);
								if (data[0]=='C')
								{
									// For type "X", host "pc" and port 9000 the reply is "S.X pc
									// 9000". It is written over the same buffer as a length and
									// characters, and only the bytes up to the writer's position
									// are sent.
									string outPayload = String.Format("S.{0} {1} {2}",type,this.hostname,this.port);
									payloadMs.Position=0;
									using(BinaryWriter bw = new BinaryWriter(payloadMs))
									{
										bw.Write(outPayload.Length);
										bw.Write(outPayload.ToCharArray());
										multicastSender.SendTo(bincoming,0,(int)payloadMs.Position,SocketFlags.None,mc_listen_ipEndPoint);
									}
								}
							}
						}
					}
					catch(Exception e)
					{
						Trace.WriteLine(String.Format("Exception when multicasting {0} {1}",e.Message,e.Source));
					}
				}
			}
			multicaster.Close();
			if(multicastSender != null)
			{
				multicastSender.Close();
			}
		}

		/// <summary>Run the accepting thread for clients</summary>
		private void ListenThreadRunner() 
		{
			isStopped = false;
			// Up to 50 pending connections may queue before they are accepted.
			listener.Listen(50);
			
			Trace.WriteLine("Entering listen thread to poll for client connections (" + shouldRun + ")","Network");
			while(shouldRun) 
			{
				if (listener.Poll(1000000,SelectMode.SelectRead)) //does not require a try/catch block.
				{ 
					Trace.WriteLine("Connection found, accepting client","Network");
					Socket rClient = listener.Accept();
					// Blocking receives on the accepted socket fail after 30 seconds.
					rClient.ReceiveTimeout = 30000;
					string addr = String.Format("{0}:{1}",
						((IPEndPoint)rClient.RemoteEndPoint).Address,
						((IPEndPoint)rClient.RemoteEndPoint).Port);
					Trace.WriteLine(String.Format("Accepted connection from {0}",addr),"Network");

					PSocketClient c = null;
					try
					{
						// The handler does any handshake. A client is added under the lock before
						// its thread starts, so it is already in the list when it later removes
						// itself.
						c = ClientConnected(this,rClient);
						if(c != null)
						{
							Trace.WriteLine(String.Format("Client handshake successful from {0}",addr),"Network");
							lock(clients)
							{
								clients.Add(c);			// add current client thread to list of all clients
							}
							c.Start();					// start handling client
						}
						else
						{
							Trace.WriteLine(String.Format("Client handshake unsuccessful from {0}",addr),"Network");
							rClient.Close();
						}
					}
					catch(Exception e)
					{
						// If a failure follows a successful handler call, the client is reported
						// as disconnected before its socket is closed.
						ClientDisconnected handler = ClientDisconnected;
						if(c!=null && handler != null)
						{
							handler(c);
						}
						rClient.Close();
						Trace.WriteLine(String.Format("Error accepting client : {0}",e),"Network");
					}
				} 
			}

			// Client threads that end during this loop wait in ClientDisconnect for the lock, so
			// the list does not change while it is being enumerated.
			lock(clients)
			{
				foreach(PSocketClient c in clients)
				{
					try
					{
						c.ClientSocket.Close();
					} 
					catch(Exception e)
					{
						Trace.WriteLine(String.Format("Exception closing client socket {0} {1}",e.Message,e.Source));
					}
				}
			}
            listener.Close();
			// Set only after the client sockets and the listener are closed.
			isStopped = true;
		}

		#endregion
	}
}
