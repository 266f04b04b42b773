using System.Net.Sockets;
using System.Net.Security;
using Org.Mentalis.Security.Ssl;

namespace Veltario.Email
{
	/// <summary>
	/// SocketSsl instantiates a SecureSocket from a given socket and 
	/// SecurityOptions. The ssl socket is then used for communicating securely
	/// with the clients.
	/// </summary>
	public class SocketSsl : SecureSocket
	{
		/// <summary>Constructs a new ssl socket for receiving and sending ssl packets.</summary>
		public SocketSsl(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType, SecurityOptions options)
			: base(addressFamily, socketType, protocolType, options)
		{
		}

		/// <summary>
		/// Returns the underlying socket, which is needed for the IMAP
		/// input and output stream classes.
		/// </summary>
		/// <returns>The socket that is defining the port.</returns>
		public Socket GetSocket() 
		{
			return this.InternalSocket;
		}
	}
}
