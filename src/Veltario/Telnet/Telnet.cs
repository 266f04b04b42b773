using System;
using System.Text;
using System.Threading;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace Veltario.Telnet
{
	[ToolboxBitmap (typeof (Veltario.Telnet.Telnet), "gear_connection.ico")]
	[Serializable]
	public class Telnet : System.ComponentModel.Component
	{
		#region Variables
		private System.ComponentModel.Container components = null;
		protected TelnetInputStream input = null;
		protected TelnetOutputStream output = null;
		private String licenseKey = "";
		private int timeout = 5000;
		private int readTimeout = 0;
		private Socket socket = null;

		private string hostname = "";
		private int port = 23; 
		private Encoding encoding = Encoding.UTF8;
		private bool debug = false;
		private Stream debugStream = Console.OpenStandardOutput();
		internal Thread reader = null;
		private TelnetReader telnetReader = null;
		#endregion

		#region Delegates
		public delegate void ConnectedEventHandler(object sender, TelnetConnectedEventArgs e);
		public event ConnectedEventHandler ConnectedEvent;

		public delegate void DisconnectedEventHandler(object sender, TelnetDisconnectedEventArgs e);
		public event DisconnectedEventHandler DisconnectedEvent;
		
		public delegate void DoOptionEventHandler(object sender, TelnetDoOptionEventArgs e);
		public event DoOptionEventHandler DoOptionEvent;

		public delegate void DontOptionEventHandler(object sender, TelnetDontOptionEventArgs e);
		public event DontOptionEventHandler DontOptionEvent;

		public delegate void WillOptionEventHandler(object sender, TelnetWillOptionEventArgs e);
		public event WillOptionEventHandler WillOptionEvent;

		public delegate void WontOptionEventHandler(object sender, TelnetWontOptionEventArgs e);
		public event WontOptionEventHandler WontOptionEvent;
		
		public delegate void DataReceivedEventHandler(object sender, TelnetDataReceivedEventArgs e);
		public event DataReceivedEventHandler DataReceivedEvent;
		
		public delegate void SubOptionEventHandler(object sender, TelnetSubOptionEventArgs e);
		public event SubOptionEventHandler SubOptionEvent;
		#endregion

		#region Properties
		[System.ComponentModel.Description("Gets or sets the amount of time a Socket will wait to receive data once initiated.")]
		[System.ComponentModel.Category ("Connection")]
		public int ReadTimeout
		{
			get
			{
				lock(this)
				{
					return readTimeout;
				}
			}
			set
			{
				lock(this)
				{
					readTimeout = value;
					if (socket != null)
					{
						socket.SetSocketOption (SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, value);
					}
				}
			}
		}

		/// <summary>
		/// TELNET server host name.
		/// </summary>
		/// <value>Hostname</value>
		[System.ComponentModel.Description("Gets/Sets the TELNET server host name.")]
		[System.ComponentModel.Category ("Connection")]
		public string Hostname
		{
			get
			{
				lock(this)
				{
					return hostname;
				}
			}
			set
			{
				lock(this)
				{
					hostname = value;
				}
			}
		}

		/// <summary>
		/// TELNET server port.
		/// </summary>
		/// <value>Port number</value>
		[System.ComponentModel.Description("Gets/Sets the TELNET server port.")]
		[System.ComponentModel.Category ("Connection")]
		public int Port
		{
			get
			{
				lock(this)
				{
					return port;
				}
			}
			set
			{
				lock(this)
				{
					port = value;
				}
			}
		}

		/// <summary>
		/// Sets the Socket timeout
		/// </summary>
		/// <value>Timeout</value>
		[System.ComponentModel.Description("Gets/Sets the Socket Timeout parameter.")]
		[System.ComponentModel.Category ("Connection")]
		public int Timeout
		{
			get
			{
				lock(this)
				{
					return timeout;
				}
			}
			set
			{
				lock(this)
				{
					timeout = value;
				}
			}
		}

		/// <summary>
		/// Sets the License key
		/// </summary>
		/// <value>License Key</value>
		[System.ComponentModel.Description("Gets/Sets the license key.")]
		[System.ComponentModel.Category ("Connection")]
		public string LicenseKey
		{
			get
			{
				return licenseKey;
			}
			set
			{
				licenseKey = value;
			}
		}

		/// <summary>
		/// Sets the Telnet debug flag
		/// </summary>
		/// <value>Debug Flag</value>
		[System.ComponentModel.Description("Gets/Sets the Telnet debug flag.")]
		[System.ComponentModel.Category ("Data")]
		public bool Debug
		{
			get
			{
				lock(this)
				{
					return debug;
				}
			}
			set
			{
				lock(this)
				{
					debug = value;
				}
			}
		}

		/// <summary>
		/// Sets the Telnet debug OUTput stream
		/// </summary>
		/// <value>Debug OUTput Stream</value>
		[System.ComponentModel.Description("Gets/Sets the debug output stream.")]
		[System.ComponentModel.Category ("Data")]
		[System.ComponentModel.Browsable(false)]
		public Stream DebugStream
		{
			get
			{
				lock(this)
				{
					return debugStream;
				}
			}
			set
			{
				lock(this)
				{
					debugStream = value;
				}
			}
		}

		/// <summary>
		/// Sets the encoding used when converting between string and bytes. Default is Encoding.UTF8. 
		/// </summary>
		/// <remarks>
		/// <para>
		/// By default, the send() methods accept a byte[] or a Stream that they
		/// will write as-is  to the Telnet connection.  This means that any
		/// string must be converted to bytes prior to sending it.  
		/// </para>
		/// <para>
		/// This convenience property allows a convenient way to call sendTyped()
		/// with a string that will be converted to bytes using the specified
		/// encoding object prior to sending across the Telnet connection.
		/// </para>
		/// </remarks>
		[System.ComponentModel.Description("Gets/Sets the Encoding used when converting between string and bytes. Default is Encoding.UTF8.")]
		[System.ComponentModel.Category ("Data")]
		[System.ComponentModel.Browsable(false)]
		public Encoding Encoding
		{
			get
			{
				lock(this)
				{
					return encoding;
				}
			}
			set
			{
				lock(this)
				{
					encoding = value;
				}
			}
		}
		#endregion
		
		protected internal static int
			NULL=0, BEL=7, BS=8, HT=9, LF=10, VT=11, FF=12, CR=13,
			SE=240, NOP=241, DM=242, BRK=243, IP=244, AO=245,
			AYT=246, EC=247, EL=248, GA=249, SB=250, WILL=251,
			WONT=252, DO=253, DONT=254, IAC=255;

		public Telnet()
		{
			InitializeComponent();
			DataReceivedEvent += new DataReceivedEventHandler(OnDataReceived);
		}
		public Telnet(string host) : this(host,23)
		{
		}
		public Telnet(string host, int port) : this()
		{
			Hostname = host;
			Port = port;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null) 
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		
		/// <summary>
		/// Send a TELNET protocol DO option command to the server
		/// </summary>
		/// <param name="opt">TelnetOption</param>
		public void SendDoOption(TelnetOption opt)
		{
			SendCommand(DO, opt.OptionCode);
		}

		/// <summary>
		/// Send a TELNET protocol DON'T option command to the server
		/// </summary>
		/// <param name="opt">TelnetOption</param>
		public void SendDontOption(TelnetOption opt)
		{
			SendCommand(DONT, opt.OptionCode);
		}

		/// <summary>
		/// Send a TELNET protocol WILL option command to the server
		/// </summary>
		/// <param name="opt">TelnetOption</param>
		public void SendWillOption(TelnetOption opt)
		{
			SendCommand(WILL, opt.OptionCode);
		}

		/// <summary>
		/// Send a TELNET protocol WON'T option command to the server
		/// </summary>
		/// <param name="opt">TelnetOption</param>
		public void SendWontOption(TelnetOption opt)
		{
			SendCommand(WONT, opt.OptionCode);
		}

		private class TelnetReader
		{
			private NetworkStream inStream = null;
			private Veltario.Telnet.Telnet telnet = null;
			private MemoryStream stream = new MemoryStream();
			public TelnetReader(Veltario.Telnet.Telnet telnet, NetworkStream inStream)
			{
				this.telnet = telnet;
				this.inStream = inStream;
				telnet.telnetReader = this;
			}

			/// <summary>
			/// Hands on the data read so far. CommandRead calls it first, so data that a command
			/// follows (a login prompt, then IAC WILL ECHO) is not held back until more data comes.
			/// </summary>
			public void Flush()
			{
				if (stream.Length > 0)
				{
					telnet.FireDataReceivedEvent(this, new TelnetDataReceivedEventArgs(stream.ToArray()));
					stream.SetLength(0);
				}
			}
			
			public void Run()
			{
				lock(this)
				{
					int b = 0;

					try
					{
						while ((b = inStream.ReadByte()) != -1)
						{
							stream.WriteByte((byte)b);

							if (inStream.DataAvailable == false)
							{
								Flush();
							}
						}
					}
					catch (System.IO.IOException)
					{
						// Disconnect closed the socket under the read: the reader ends here, as
						// nothing would catch the error on its own thread.
					}
					finally
					{
						telnet.Disconnect();
					}
				}
			}
		}

		public void Connect()
		{
			VerifyLicense();
			lock(this)
			{
				try
				{
					this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					IPAddress address = null;
					try
					{
						address = IPAddress.Parse(Hostname);
					}
					catch(Exception){
						if(address == null)
						{
							IPHostEntry entry = Dns.GetHostEntry(Hostname);
							IPAddress[] addresses = entry.AddressList;
							address = addresses[0];
							foreach (IPAddress candidate in addresses)
							{
								if (candidate.AddressFamily == AddressFamily.InterNetwork)
								{
									address = candidate;
									break;
								}
							}
						}
					}

					IPEndPoint endPoint = new IPEndPoint(address, Port);
					this.socket.Connect(endPoint);

					this.input = new TelnetInputStream(this, socket);
					this.output = new TelnetOutputStream(this, socket);
					ReadTimeout = readTimeout;

					TelnetReader dataReader = new TelnetReader(this, this.input);

					ThreadStart start = new ThreadStart(dataReader.Run);
					Thread readerThread = new Thread(start);
					readerThread.Start();

					TelnetConnectedEventArgs ea = new TelnetConnectedEventArgs(Hostname, Port);
					FireConnectedEvent(this, ea);
				}
				catch (Exception e)
				{
					Disconnect();
					throw e;
				}
			}
		}
		
		public TelnetOutputStream GetOutputStream()
		{
			return output;
		}

		/// <summary>
		/// Close socket connection to TELNET server.
		/// </summary>
		public void Disconnect()
		{
			lock(this)
			{
				// The reader's own Disconnect at the end of the stream finds the socket gone, so
				// Disconnected is raised once.
				if (socket == null)
				{
					return;
				}
				TelnetDisconnectedEventArgs ea = new TelnetDisconnectedEventArgs(Hostname, Port);
				try 
				{
					input.Close();
				} 
				catch (Exception) 
				{}
				
				try 
				{
					output.Close();
				} 
				catch (Exception) 
				{}
				
				try 
				{
					socket.Close();
				} 
				catch (Exception) 
				{} 
				socket = null;
				
				FireDisconnectedEvent(this,ea);
			}
		}
		
		public void CommandRead(int code)
		{
			lock(this)
			{
				if (telnetReader != null)
				{
					telnetReader.Flush();
				}
				// Only WILL, WONT, DO, DONT and SB carry an option byte; NOP, GA and the other
				// two-byte commands are followed by data.
				if (code < SB)
				{
					return;
				}
				// read the option
				int optionCode = input.ReadByte();
				TelnetOption opt = new TelnetOption(optionCode);
				if (code == WILL)
				{
					TelnetWillOptionEventArgs ea = new TelnetWillOptionEventArgs(opt);
					FireWillOptionEvent(this, ea);
				}
				else if (code == WONT)
				{
					TelnetWontOptionEventArgs ea = new TelnetWontOptionEventArgs(opt);
					FireWontOptionEvent(this, ea);
				}
				else if (code == DO)
				{
					TelnetDoOptionEventArgs ea = new TelnetDoOptionEventArgs(opt);
					FireDoOptionEvent(this, ea);
				}
				else if (code == DONT)
				{
					TelnetDontOptionEventArgs ea = new TelnetDontOptionEventArgs(opt);
					FireDontOptionEvent(this, ea);
				}
				else if (code == SB)
				{
					MemoryStream stream = new MemoryStream();
					int b = input.Tread();
					while (b != -1)
					{
						if (b == IAC)
						{
							// two IAC chars means a literal 255
							int b2 = input.ReadByte();
							if (b2 == IAC)
							{
								stream.WriteByte((byte)IAC);
							}
							else if (b2 == SE)
							{
								break;
							}
							else
							{
								CommandRead(b2);
							}
						}
						else
						{
							stream.WriteByte((byte)b);
						}
						b = input.Tread();
					}

					opt.ReadSubnegotiation(new MemoryStream(stream.ToArray()));
					TelnetSubOptionEventArgs ea = new TelnetSubOptionEventArgs(opt);
					FireSubOptionEvent(this, ea);
				}
			}
		}
		
		public void SendSubOption(TelnetOption opt)
		{
			lock(this)
			{
				try
				{
					MemoryStream stream = new MemoryStream();
					stream.WriteByte((byte)IAC);
					stream.WriteByte((byte)SB);
					stream.WriteByte((byte)opt.OptionCode);
					opt.WriteSubnegotiation(stream);
					stream.WriteByte((byte)IAC);
					stream.WriteByte((byte)SE);
					byte[] data = stream.ToArray();
					output.Twrite(data);
				}
				catch (Exception e)
				{
					Disconnect();
					throw e;
				}
			}
		}
		
		public void SendCommand(int command)
		{
			lock(this)
			{
				try
				{
					byte[] data = new byte[2];
					data[0] = (byte)IAC;
					data[1] = (byte)command;
					output.Twrite(data);
				}
				catch (Exception e)
				{
					Disconnect();
					throw e;
				}
			}
		}
		
		public void SendCommand(int command, int parameter)
		{
			lock(this)
			{
				try
				{
					byte[] data = new byte[3];
					data[0] = (byte)IAC;
					data[1] = (byte)command;
					data[2] = (byte)parameter;
					output.Twrite(data);
				}
				catch (Exception e)
				{
					Disconnect();
					throw e;
				}
			}
		}
		/// <summary>
		/// Sends debug message to OUTput debug stream.
		/// </summary>
		/// <param name="msg">Debug message</param>
		public void DebugMessage(String msg)
		{
			byte[] buf = Encoding.UTF8.GetBytes(msg);
			DebugStream.Write(buf,0,buf.Length);
		}

		private void VerifyLicense()
		{
			try
			{
				Telnet_Factory_for_NET.Instance.Verify(licenseKey);
			}
			catch(Exception e)
			{
				throw new Exception(e.Message);
			}
		}
		#region Events
		private void OnDataReceived(object sender, TelnetDataReceivedEventArgs e)
		{
			if (Debug)
			{
				DebugStream.Write(e.Data,0,e.Data.Length);
			}
		}
		public void FireConnectedEvent(object sender, TelnetConnectedEventArgs e)
		{
			if (ConnectedEvent != null)
			{
				ConnectedEvent(sender, e);
			}
		}

		public void FireDisconnectedEvent(object sender, TelnetDisconnectedEventArgs e)
		{
			if (DisconnectedEvent != null)
			{
				DisconnectedEvent(sender, e);
			}
		}
		
		public void FireDoOptionEvent(object sender, TelnetDoOptionEventArgs e)
		{
			if (DoOptionEvent != null)
			{
				DoOptionEvent(sender, e);
			}
		}
		
		public void FireDontOptionEvent(object sender, TelnetDontOptionEventArgs e)
		{
			if (DontOptionEvent != null)
			{
				DontOptionEvent(sender, e);
			}
		}
		
		public void FireWillOptionEvent(object sender, TelnetWillOptionEventArgs e)
		{
			if (WillOptionEvent != null)
			{
				WillOptionEvent(sender, e);
			}
		}
		
		public void FireWontOptionEvent(object sender, TelnetWontOptionEventArgs e)
		{
			if (WontOptionEvent != null)
			{
				WontOptionEvent(sender, e);
			}
		}
		
		public void FireDataReceivedEvent(object sender, TelnetDataReceivedEventArgs e)
		{
			if (DataReceivedEvent != null)
			{
				DataReceivedEvent(sender, e);
			}
		}
		
		public void FireSubOptionEvent(object sender, TelnetSubOptionEventArgs e)
		{
			if (SubOptionEvent != null)
			{
				SubOptionEvent(sender, e);
			}
		}

		#endregion
	}
}
