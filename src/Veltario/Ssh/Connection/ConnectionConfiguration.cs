using System.IO;
using Veltario.Util;
using Veltario.Ssh.Authentication;
using Veltario.Ssh.Transport;

namespace Veltario.Ssh.Connection
{
	/// <summary>
	/// The settings of a connection: its logger and those of the transport and of the
	/// authentication it runs over, which the logger settings are passed down to.
	/// </summary>
	public class ConnectionConfiguration : Configuration
	{
		/// <summary>The logger level, also set on the transport and authentication settings.</summary>
		public override Logger.Level LoggerLevel
		{
			get { return base.LoggerLevel; }
			set
			{
				base.LoggerLevel = value;
				transportConfig.LoggerLevel = value;
				authenticationConfig.LoggerLevel = value;
			}
		}

		/// <summary>The logger stream, also set on the transport and authentication settings.</summary>
		public override TextWriter LoggerStream
		{
			get { return base.LoggerStream; }
			set
			{
				base.LoggerStream = value;
				transportConfig.LoggerStream = value;
				authenticationConfig.LoggerStream = value;
			}
		}

		/// <summary>The transport's settings: the algorithms offered.</summary>
		public TransportConfiguration TransportConfig
		{
			get { return transportConfig; }
		}

		/// <summary>The authentication's settings: the method clients and the strategy.</summary>
		public AuthenticationConfiguration AuthenticationConfig
		{
			get { return authenticationConfig; }
		}

		private readonly TransportConfiguration transportConfig = new TransportConfiguration();
		private readonly AuthenticationConfiguration authenticationConfig = new AuthenticationConfiguration();
	}
}
