using System;
using System.IO;
using Veltario.Test;

namespace Veltario.Tests
{
	/// <summary>
	/// The test servers' settings, loaded from settings.xml by TestParameters.Load: the host,
	/// account and timeouts of TestParameters plus one port for each server.
	/// </summary>
	public class TestSettings : TestParameters
	{
		private static TestSettings current;

		public int ImapPort, ImapsPort, PopPort, PopsPort, SmtpPort, SmtpsPort;
		public int TelnetPort, RloginPort, RexecPort, SshPort, SocksPort, SocksAuthPort;

		/// <summary>The settings file beside the test assembly, read once.</summary>
		public static TestSettings Current
		{
			get
			{
				if (current == null)
				{
					string dir = Path.GetDirectoryName(typeof(TestSettings).Assembly.Location);
					current = (TestSettings) Load(Path.Combine(dir, "settings.xml"), typeof(TestSettings));
				}
				return current;
			}
		}
	}
}
