/*
 * Base for proxy login steps on a connected socket. Subclasses implement a synchronous
 * Authenticate and an asynchronous BeginAuthenticate, which must call the callback when it
 * finishes. The base keeps the socket, a buffer and an integer BufferOffset for them.
 * NullProxyAuthenticator performs no exchange and reports completion at once.
 */
using System;
using System.Net.Sockets;

namespace Veltario.Util.Proxy {
	internal abstract class ProxyAuthenticator : IProxyAuthenticator {
		private byte[] buffer;
		private Socket server;
		protected ErrorHandler callback;
		private int bufferOffset;

		/// <summary>
		/// Authenticates the user synchronously.
		/// </summary>
		public abstract void Authenticate();

		/// <summary>
		/// Authenticates the user asynchronously. The callback must be called
		/// at the end of the authentication procedure.
		/// </summary>
		/// <param name="callback">The completion callback</param>
		public abstract void BeginAuthenticate(ErrorHandler callback);

		public ProxyAuthenticator(Socket server) {
      Socket = server;
		}

		protected Socket Socket {
			get {
				return server;
			}
			set {
        // Rejecting null here means every subclass can rely on Socket being set from construction
        // on.
        if (value == null)
          throw new ArgumentNullException ();
        server = value;
			}
		}

		protected byte[] AuthBuffer{
			get {
				return buffer;
			}
			set {
				buffer = value;
			}
		}

		/// <summary>
		/// BufferOffset reads and writes the bufferOffset field; the base class never uses it itself.
		/// </summary>
		protected int BufferOffset {
			get {
				return bufferOffset;
			}
			set {
				bufferOffset = value;
			}
		}
	}
	
	internal sealed class NullProxyAuthenticator : ProxyAuthenticator{
		public NullProxyAuthenticator(Socket server) : base(server){
		}
		
		public override void Authenticate() {
		}

		public override void BeginAuthenticate(ErrorHandler callback) {
			// Calls the callback before returning, on the caller's thread, with null; a null
			// callback throws NullReferenceException.
			callback(null);
		}
	}
}
