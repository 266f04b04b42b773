/*
 * The SOCKS5 username/password login of RFC 1929: the client sends version 1, the user name and
 * the password, each with its length byte; the proxy answers with version and status, 0 meaning
 * success.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace Veltario.Util.Proxy {
	internal sealed class UsernamePasswordAuthenticator : ProxyAuthenticator {
		private string user;
		private string pass;

		public UsernamePasswordAuthenticator(Socket server, string user, string pass) : base(server) {
			this.user = user;
			this.pass = pass;
		}

		private byte[] GetRequestBytes() {
			byte[] userBytes = Encoding.ASCII.GetBytes(user);
			byte[] passBytes = Encoding.ASCII.GetBytes(pass);
			byte[] request = new byte[3 + userBytes.Length + passBytes.Length];
			request[0] = 1;
			request[1] = (byte)userBytes.Length;
			Array.Copy(userBytes, 0, request, 2, userBytes.Length);
			request[2 + userBytes.Length] = (byte)passBytes.Length;
			Array.Copy(passBytes, 0, request, 3 + userBytes.Length, passBytes.Length);
			return request;
		}

		private static void CheckStatus(byte[] reply) {
			if (reply[1] != 0)
				throw new ProxyException("Username/password authentication failed.");
		}

		public override void Authenticate() {
			Socket.Send(GetRequestBytes());
			byte[] reply = new byte[2];
			for (int received = 0; received < reply.Length; ) {
				int count = Socket.Receive(reply, received, reply.Length - received, SocketFlags.None);
				if (count <= 0)
					throw new SocketException((int)SocketError.ConnectionReset);
				received += count;
			}
			CheckStatus(reply);
		}

		public override void BeginAuthenticate(ErrorHandler callback) {
			this.callback = callback;
			AuthBuffer = GetRequestBytes();
			Socket.BeginSend(AuthBuffer, 0, AuthBuffer.Length, SocketFlags.None, new AsyncCallback(OnSent), null);
		}

		private void OnSent(IAsyncResult ar) {
			try {
				Socket.EndSend(ar);
				AuthBuffer = new byte[2];
				BufferOffset = 0;
				Socket.BeginReceive(AuthBuffer, 0, AuthBuffer.Length, SocketFlags.None, new AsyncCallback(OnReceived), null);
			}
			catch (Exception e) {
				callback(e);
			}
		}

		private void OnReceived(IAsyncResult ar) {
			try {
				int count = Socket.EndReceive(ar);
				if (count <= 0)
					throw new SocketException((int)SocketError.ConnectionReset);
				BufferOffset += count;
				if (BufferOffset < AuthBuffer.Length) {
					Socket.BeginReceive(AuthBuffer, BufferOffset, AuthBuffer.Length - BufferOffset, SocketFlags.None, new AsyncCallback(OnReceived), null);
					return;
				}
				CheckStatus(AuthBuffer);
			}
			catch (Exception e) {
				callback(e);
				return;
			}
			callback(null);
		}
	}
}
