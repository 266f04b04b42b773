/*
 * Holds connection and test settings as public read/write properties so XmlSerializer can
 * round-trip them: Load reads an instance from an XML file and Save writes one back. Each property
 * only stores and returns its backing field, with no validation. Values missing from the XML keep
 * their field defaults: null strings, zero numbers and false flags.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Veltario.Test
{
	/// <summary>
	/// <p>Test Configuration bean</p>
	///
	/// @version	1.1.0
	/// @since		1.0
	/// @see		Veltario.Test
	/// </summary>
	public class TestParameters
	{
		private string server = null;

		private string host = null;

		private int port;

		private string username = null;

		private string password = null;

		/// <summary>
		/// Timeout values are stored exactly as given; their unit is set by the code that reads
		/// them.
		/// </summary>
		private int connectionTimeout;

		private int readingTimeout;

		private bool debug = false;

		private string licenseKey = null;

		private string baseDir = null;

		private bool ccc = false;

		private bool shutdownCCC = false;

		/// <summary>Loads test parameters from an XML file.</summary>
		public static TestParameters Load( string file, Type type )
		{
			// OpenRead throws if the file is missing, before any serializer is built.
			FileInfo f = new FileInfo( file );
			Stream stream = f.OpenRead();

			// The serializer is built for the caller's type, so a subclass with extra properties
			// can be loaded; a type that is not TestParameters or derived from it makes the cast
			// below throw.
			XmlSerializer serializer = new
				XmlSerializer( type );
			
			try
			{
				return ( TestParameters ) serializer.Deserialize( stream );
			} finally
			{
				// Closing in finally releases the file even when deserialization throws.
				stream.Close();
			}
		}

		/// <summary>Saves test parameters to an XML file.</summary>
		public static void Save( string file, TestParameters parameters )
		{
			FileInfo f = new FileInfo( file );
			// Create makes the file, replacing an existing one whole.
			Stream stream = f.Create();

			// Using the runtime type writes a subclass's extra properties too, matching how Load
			// accepts a type.
			XmlSerializer serializer = new
				XmlSerializer( parameters.GetType() );
			
			try
			{
				serializer.Serialize( stream, parameters );
			} finally
			{
				stream.Close();
			}
		}

		/// <summary>Sets and returns the target SSHD server name or ip.</summary>
		public string Server
		{
			get
			{
				return server;
			}
			set
			{
				this.server = value;
			}
		}

		/// <summary>Sets and returns the name or ip of the host to
		/// connecto to.</summary>
		public string Host
		{
			get
			{
				return host;
			}
			set
			{
				this.host = value;
			}
		}

		/// <summary>Sets and returns the port to connect to.</summary>
		public int Port
		{
			get
			{
				return port;
			}
			set
			{
				this.port = value;
			}
		}

		/// <summary>Sets and returns the username to use while
		/// authenticating.</summary>
		public string Username
		{
			get
			{
				return username;
			}
			set
			{
				this.username = value;
			}
		}

		/// <summary>Sets and returns the password to use while authenticating
		/// if available.</summary>
		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				this.password = value;
			}
		}

		/// <summary>Sets and returns the timeout used when connecting.</summary>
		public int ConnectionTimeout
		{
			get
			{
				return connectionTimeout;
			}
			set
			{
				this.connectionTimeout = value;
			}
		}

		/// <summary>Sets and returns the timeout used when reading.</summary>
		public int ReadingTimeout
		{
			get
			{
				return readingTimeout;
			}
			set
			{
				this.readingTimeout = value;
			}
		}

		/// <summary>Sets and returns if debug messages should be turned on.</summary>
		public bool Debug
		{
			get
			{
				return debug;
			}
			set
			{
				this.debug = value;
			}
		}

		/// <summary>Sets and returns the license key ID.</summary>
		public string LicenseKey
		{
			get
			{
				return licenseKey;
			}
			set
			{
				this.licenseKey = value;
			}
		}

		/// <summary>Sets and returns the base directory of tests.</summary>
		public string BaseDir
		{
			get
			{
				return baseDir;
			}
			set
			{
				this.baseDir = value;
			}
		}

		/// <summary>Sets or returns if CCC should be used for file transfer sessions.</summary>
		public bool CCC
		{
			get
			{
				return ccc;
			}
			set
			{
				this.ccc = value;
			}
		}

		/// <summary>Sets and returns if the control channel should be shutdown after
		/// opening a file transfer session.</summary>
		public bool ShutdownCCC
		{
			get
			{
				return shutdownCCC;
			}
			set
			{
				this.shutdownCCC = value;
			}
		}
	}
}
