/*
 * Provides a base class for handling one accepted TCP connection on its own thread, driven by a
 * PSocketServer. Handle polls the socket in a loop. When data is readable it calls MessagePending,
 * and when the poll times out it calls Idle; either one returning false ends the loop. The loop
 * also ends when the server stops running, the socket disconnects or most exceptions occur. The
 * socket is then closed and the server is told, so it can drop the client from its list. The Write
 * overloads send integers in little-endian byte order.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace com.Jallalia.NetworkShared
{
	public abstract class PSocketClient
	{
		protected PSocketServer		server;
		protected Socket			client;
		/// <summary>
		/// Created in the constructor to run Handle; nothing starts it except Start.
		/// </summary>
		private Thread				t;

		public Socket ClientSocket { get { return client; } }

		/// <summary>
		/// Shared by every client. Handle multiplies it by 1000 to get the Poll timeout in
		/// microseconds, so the default 1000 gives a one-second poll.
		/// </summary>
		private static int pollInterval = 1000;
		public static int PollInterval { get { return pollInterval; } set { pollInterval = value; } }

		private int poll_timeout;
		public int PollTimeout { get { return poll_timeout; } set { poll_timeout = value; } }

		/// <summary>
		/// Follows the server's run flag, so calling Stop on the server ends every client loop
		/// after its current poll.
		/// </summary>
		public bool Running { get { return server.Running; } }

		public void Start()
		{
			t.Start();
		}

		private string addr_string;
		public string AddressString 
		{
			get 
			{
				// Built once on first read and cached, so later reads return the same text even
				// after the socket closes.
				if(addr_string==null)
				{
					addr_string = ((IPEndPoint)client.RemoteEndPoint).Address + ":" + ((IPEndPoint)client.RemoteEndPoint).Port.ToString();
				}
				return addr_string;
			}
		}

		public void Write(short val)
		{
			byte[] buffer = new byte[2];
			// Low byte goes first: 0x1234 is sent as 0x34 then 0x12.
			buffer[1] = (byte)((val >> 8) & 0xFF);
			buffer[0] = (byte)((val) & 0xFF);
			client.Send(buffer);
		}

		public void Write(int val)
		{
			byte[] buffer = new byte[4];
			buffer[3] = (byte)((val >> 24) & 0xFF);
			buffer[2] = (byte)((val >> 16) & 0xFF);
			buffer[1] = (byte)((val >> 8) & 0xFF);
			buffer[0] = (byte)((val >> 0) & 0xFF);
			client.Send(buffer);
		}

		public PSocketClient(PSocketServer server,Socket socket)
		{
			this.server   = server;
			this.client   = socket;

			// The thread is not started here, so the ClientConnected handler can finish setting up
			// before the server calls Start.
			t = new Thread(new ThreadStart(Handle));
		}

		public virtual bool Handshake() { return true; }

		public void Handle()
		{
			try
			{
				int poll_interval = 1000;
				Thread.Sleep(250);

				try
				{
					poll_interval = PollInterval;
				}	catch(Exception) {}

				int timeout = poll_interval * 1000;

				while (server.Running && client.Connected) 
				{
					try
					{
						// A readable poll with no bytes available means the peer closed the
						// connection; the thrown exception falls to the generic catch branch,
						// which traces it and leaves the loop.
						if (client.Poll(timeout,SelectMode.SelectRead))
						{
							if (!client.Connected || client.Available == 0)
							{
								throw new Exception("Poll returned true, but no data available (" + client.Connected + "," + client.Available + ")");
							}
						}
						else
						{
							// On a poll timeout, Idle decides whether a connected client is kept.
							if (client.Connected 
								&& !Idle()) 
							{
								break;
							}
							continue;
						}

						// A subclass reads the pending message here; returning false closes the
						// connection.
						if (!MessagePending())
						{
							break;
						}
					}
					catch (Exception e)
					{
						if(e.Message.Equals("The message filter indicated that the application is busy."))
						{
							Thread.Sleep(250);
						}
						else if(e.Message.StartsWith("Cannot access a disposed object named \"System.Net.Sockets.Socket\""))
						{
							break;
						}
						else
						{
							System.Diagnostics.Trace.WriteLine("Exception handling client socket : " + e.Message + e.StackTrace);
							break;
						}
					}
				}
				client.Close();
			}
			catch(Exception e)
			{
				System.Diagnostics.Trace.WriteLine(e.ToString());
			}
			finally
			{
				// Runs whether or not Close threw, so the server always gets to raise its
				// disconnect event and remove this client.
				server.ClientDisconnect(this);
			}
		}

		public abstract bool Idle();
		public abstract bool MessagePending();
	}
}
