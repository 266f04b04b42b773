/*
 * Negotiates a SOCKS5 connection through a proxy socket, either by blocking calls or by a chain of
 * asynchronous callbacks. Both paths do the same steps in order: offer authentication methods, run
 * the authenticator the proxy picks, send the connect request, then read the reply header and its
 * trailing address. The blocking Negotiate methods send on Socket as it is, so it must already be
 * connected to the proxy, while BeginNegotiate connects to proxyEndPoint itself. The asynchronous
 * chain shares the Request, ResponseBuffer and BufferOffset state between callbacks, so one
 * instance should run only one negotiation at a time.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Veltario.Util.Proxy
{
    /// <summary>
    /// Socks5 proxy implementation.
    /// </summary>
    internal sealed class Socks5Client : ProxyClientBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new Socks5 proxy client.
        /// </summary>
        /// <param name="server">The proxy.</param>
        public Socks5Client(Socket server) : this(server, "")
        {
        }

        /// <summary>
        /// Initializes a new Socks5 proxy client.
        /// </summary>
        /// <param name="server">The proxy.</param>
        /// <param name="user">The username to authenticate with.</param>
        public Socks5Client(Socket server, string user) : this(server, user, "")
        {
        }

        /// <summary>
        /// Initializes a new Socks5 proxy client.
        /// </summary>
        /// <param name="server">The proxy.</param>
        /// <param name="user">The username to authenticate with.</param>
        /// <param name="pass">The password to authenticate with.</param>
        public Socks5Client(Socket server, string user, string pass)
            : base(server, user)
        {
            // Going through the property means a null password throws ArgumentNullException; the
            // shorter constructors pass an empty string instead of null.
            Password = pass;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sends the same four-byte method offer as OnConnect, then uses the second byte of the
        /// reply to choose NullProxyAuthenticator for 0 or UsernamePasswordAuthenticator for 2.
        /// </summary>
        private void Authenticate()
        {
            Socket.Send(new byte[] { 0x05, 0x02, 0x00, 0x02 });
            byte[] reply = ReceiveExactly(2);
            // 0xFF is tested before the switch so that a refusal gives a ProxyException rather
            // than the ProtocolViolationException of the default case.
            if (reply[1] == 0xFF) throw new ProxyException("No authentication method accepted.");
            IProxyAuthenticator method;
            switch (reply[1])
            {
                case 0: { method = new NullProxyAuthenticator(Socket); } break;
                case 2: { method = new UsernamePasswordAuthenticator(Socket, User, Password); } break;
                default: throw new ProtocolViolationException();
            }
            method.Authenticate();
        }

        /// <summary>
        /// Builds a request that names the target by host name: four header bytes, a length byte at
        /// index 4, the ASCII host from index 5, then the two port bytes. A 10-character host gives
        /// a 17-byte buffer with the port at indexes 15 and 16.
        /// </summary>
        private byte[] GetHostRequestBytes(string host, int port)
        {
            if (null == host) throw new ArgumentNullException();
            // The 255 limit exists because the length has to fit in the single byte at index 4.
            if (port <= 0 ||
                port > 65535 ||
                host.Length > 255) throw new ArgumentException();
            byte[] buffer = new byte[7 + host.Length];
            buffer[0] = 0x05;
            buffer[1] = 0x01;
            buffer[2] = 0x00;
            buffer[3] = 0x03;
            buffer[4] = (byte)host.Length;
            Array.Copy(Encoding.ASCII.GetBytes(host), 0,
                buffer, 5, host.Length);
            Array.Copy(EncodePort(port), 0,
                buffer, host.Length + 5, 2);
            return buffer;
        }

        /// <summary>
        /// Builds a request that names the target by raw address bytes, with the port written
        /// directly after them.
        /// </summary>
        private byte[] GetEndPointRequestBytes(IPEndPoint remoteEP)
        {
            if (null == remoteEP) throw new ArgumentNullException();
            byte[] address = remoteEP.Address.GetAddressBytes();
            byte[] buffer = new byte[6 + address.Length];
            buffer[0] = 0x05;
            buffer[1] = 0x01;
            buffer[2] = 0x00;
            // A 4-byte address is marked 0x01 and any other length 0x04, so a 16-byte address
            // gives a 22-byte request.
            buffer[3] = (byte)(address.Length == 4 ? 0x01 : 0x04);
            Array.Copy(address, 0, buffer, 4, address.Length);
            Array.Copy(EncodePort(remoteEP.Port), 0, buffer, 4 + address.Length, 2);
            return buffer;
        }

        /// <summary>Automatically negotiates socks connection.</summary>
        public override void Negotiate(string host, int port) => NegotiateRequest(GetHostRequestBytes(host, port));
        /// <summary>Automatically negotiates socks connection.</summary>
        public override void Negotiate(IPEndPoint remoteEP) => NegotiateRequest(GetEndPointRequestBytes(remoteEP));

        /// <summary>
        /// Any nonzero status byte closes the socket and throws a ProxyException carrying that
        /// byte; otherwise the rest of the reply is read and discarded.
        /// </summary>
        private void NegotiateRequest(byte[] request)
        {
            Authenticate();
            Socket.Send(request);
            byte[] reply = ReceiveExactly(4);
            if (reply[1] != 0x00)
            {
                Socket.Close();
                throw new ProxyException(reply[1]);
            }
            // The lengths below cover the address plus two port bytes: 4+2, a length byte followed
            // by that many bytes plus 2, or 16+2.
            switch (reply[3])
            {
                case 0x01: reply = ReceiveExactly(6); break;
                case 0x03: reply = ReceiveExactly(1); reply = ReceiveExactly(reply[0] + 2); break;
                case 0x04: reply = ReceiveExactly(18); break;
                default: Socket.Close(); throw new ProtocolViolationException();
            }
        }

        /// <summary>Asynchronously negotiates socks connection.</summary>
        public override ProxyAsyncResult BeginNegotiate(string host, int port, ErrorHandler callback, IPEndPoint proxyEndPoint)
        {
            // The request is built before anything else, so invalid host or port arguments throw
            // to the caller before any connection attempt starts.
            Request = GetHostRequestBytes(host, port);
            ProxyAsyncResult result = BeginResult(callback);
            Socket.BeginConnect(proxyEndPoint, new AsyncCallback(OnConnect), Socket);
            return result;
        }

        /// <summary>Asynchronously negotiates socks connection.</summary>
        public override ProxyAsyncResult BeginNegotiate(IPEndPoint remoteEP, ErrorHandler callback, IPEndPoint proxyEndPoint)
        {
            Request = GetEndPointRequestBytes(remoteEP);
            ProxyAsyncResult result = BeginResult(callback);
            Socket.BeginConnect(proxyEndPoint, new AsyncCallback(OnConnect), Socket);
            return result;
        }

        private void OnConnect(IAsyncResult ar)
        {
            try { Socket.EndConnect(ar); }
            catch (Exception e) { Callback(e); return; }
            // Sends the same method offer as Authenticate; each callback passes failures to
            // Callback and stops the chain rather than throwing.
            try { Socket.BeginSend(new byte[] { 0x05, 0x02, 0x00, 0x02 }, 0, 4, SocketFlags.None, new AsyncCallback(OnAuthMethodSent), Socket); }
            catch (Exception e) { Callback(e); }
        }

        private void OnAuthMethodSent(IAsyncResult ar)
        {
            try { Socket.EndSend(ar); }
            catch (Exception e) { Callback(e); return; }
            try 
            {
                ResponseBuffer = new byte[1024];
                BufferOffset = 0;
                Socket.BeginReceive(ResponseBuffer, 0, ResponseBuffer.Length, SocketFlags.None, new AsyncCallback(OnAuthMethodReceived), Socket);
            }
            catch (Exception e) { Callback(e); }
        }

        private void OnAuthMethodReceived(IAsyncResult ar)
        {
            try 
            {
                BufferOffset += EndReceive(ar);
            }
            catch (Exception e) { Callback(e); return; }
            try 
            {
                // Keeps receiving into the rest of the buffer until at least two bytes have
                // arrived, because the chosen method is the second byte.
                if (BufferOffset < 2)
                {
                    Socket.BeginReceive(ResponseBuffer, BufferOffset,
                        ResponseBuffer.Length - BufferOffset, SocketFlags.None, new AsyncCallback(OnAuthMethodReceived), Socket);
                    return;
                }
                switch (ResponseBuffer[1])
                {
                    case 0x00: { new NullProxyAuthenticator(Socket).BeginAuthenticate(new ErrorHandler(OnAuthenticated)); } return;
                    case 0x02: { new UsernamePasswordAuthenticator(Socket, User, Password).BeginAuthenticate(new ErrorHandler(OnAuthenticated)); } return;
                    // A method value other than 0 or 2, including the 0xFF refusal, ends the chain
                    // with a SocketException.
                    default: Callback(new SocketException()); return;
                }
            }
            catch (Exception e) { Callback(e); }
        }

        /// <summary>
        /// Runs after the authenticator finishes; only on success is the stored Request sent.
        /// </summary>
        private void OnAuthenticated(Exception error)
        {
            if (null != error) Callback(error);
            else try { Socket.BeginSend(Request, 0, Request.Length, SocketFlags.None, new AsyncCallback(OnRequestSent), Socket); }
                catch (Exception e) { Callback(e); }
        }

        private void OnRequestSent(IAsyncResult ar)
        {
            try { Socket.EndSend(ar); }
            catch (Exception e) { Callback(e); return; }
            try 
            { 
                // Five bytes are read, one more than the blocking path's header, so index 4
                // already holds the first address byte or the name length.
                ResponseBuffer = new byte[5];
                BufferOffset = 0;
                Socket.BeginReceive(ResponseBuffer, 0, ResponseBuffer.Length, SocketFlags.None, new AsyncCallback(OnReplyReceived), Socket);
            }
            catch (Exception e) { Callback(e); }
        }

        private void OnReplyReceived(IAsyncResult ar)
        {
            try { BufferOffset += EndReceive(ar); }
            catch (Exception e) { Callback(e); return; }
            try 
            {
                // The status is checked only once all five bytes are present; a short read just
                // continues receiving into the remaining space.
                if (BufferOffset == ResponseBuffer.Length && ResponseBuffer[1] != 0x00) Callback(new ProxyException(ResponseBuffer[1]));
                else if (BufferOffset == ResponseBuffer.Length) ReadAddress(ResponseBuffer);
                else Socket.BeginReceive(ResponseBuffer, BufferOffset,
                    ResponseBuffer.Length - BufferOffset, SocketFlags.None, new AsyncCallback(OnReplyReceived), Socket);
            }
            catch (Exception e) { Callback(e); }
        }

        /// <summary>
        /// Sizes the remaining read to allow for the byte already taken: 5 instead of 6, the name
        /// length plus 2, or 17 instead of 18.
        /// </summary>
        private void ReadAddress(byte[] reply)
        {
            switch (reply[3])
            {
                case 0x01: ResponseBuffer = new byte[5]; break;
                case 0x03: ResponseBuffer = new byte[reply[4] + 2]; break;
                case 0x04: ResponseBuffer = new byte[17]; break;
                default: throw new ProtocolViolationException();
            }
            BufferOffset = 0;
            Socket.BeginReceive(ResponseBuffer, 0, ResponseBuffer.Length, SocketFlags.None, new AsyncCallback(OnAddressReceived), Socket);
        }

        private void OnAddressReceived(IAsyncResult ar)
        {
            try { BufferOffset += EndReceive(ar); }
            catch (Exception e) { Callback(e); return; }
            try 
            {
                // Callback(null) signals that the negotiation finished without error.
                if (BufferOffset == ResponseBuffer.Length) Callback(null);
                else Socket.BeginReceive(ResponseBuffer, BufferOffset,
                       ResponseBuffer.Length - BufferOffset, SocketFlags.None, new AsyncCallback(OnAddressReceived), Socket);
            }
            catch (Exception e) { Callback(e); }
        }

        #endregion

        #region Properties

        private string Password
        {
            get => password;
            set
            {
                if (null == value) throw new ArgumentNullException();
                password = value;
            }
        }

        /// <summary>
        /// Holds the request built in BeginNegotiate until OnAuthenticated can send it.
        /// </summary>
        private byte[] Request
        {
            get => request;
            set => request = value;
        }

        #endregion

        #region Fields

        private string password;
        private byte[] request;

        #endregion

    }
}
