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
            Password = pass;
        }

        #endregion

        #region Methods

        private void Authenticate()
        {
            Server.Send(new byte[] { 0x05, 0x02, 0x00, 0x02 });
            byte[] line = ReadBytes(2);
            while (line[1] == 0xFF) throw new ProxyException("No authentication method accepted.");
            IProxyAuthenticator method;
            switch (line[1])
            {
                case 0: { method = new NoAuthenticator(Server); } break;
                case 2: { method = new UsernamePasswordAuthenticator(Server, Username, Password); } break;
                default: throw new ProtocolViolationException();
            }
            method.Authenticate();
        }

        private byte[] GetHostRequestBytes(string host, int port)
        {
            if (null == host) throw new ArgumentNullException();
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
            Array.Copy(PortToBytes(port), 0,
                buffer, host.Length + 5, 2);
            return buffer;
        }

        private byte[] GetEndPointRequestBytes(IPEndPoint remoteEP)
        {
            if (null == remoteEP) throw new ArgumentNullException();
            byte[] buffer = new byte[10];
            buffer[0] = 0x05;
            buffer[1] = 0x01;
            buffer[2] = 0x00;
            buffer[3] = 0x01;
            Array.Copy(remoteEP.Address.GetAddressBytes(), 0, buffer, 4, 4);
            Array.Copy(PortToBytes(remoteEP.Port), 0, buffer, 8, 2);
            return buffer;
        }

        /// <summary>Automatically negotiates socks connection.</summary>
        public override void Negotiate(string host, int port) => NegotiateRequest(GetHostRequestBytes(host, port));
        /// <summary>Automatically negotiates socks connection.</summary>
        public override void Negotiate(IPEndPoint remoteEP) => NegotiateRequest(GetEndPointRequestBytes(remoteEP));

        private void NegotiateRequest(byte[] request)
        {
            Authenticate();
            Server.Send(request);
            byte[] line = ReadBytes(4);
            while (line[1] != 0x00)
            {
                Server.Close();
                throw new ProxyException(line[1]);
            }
            switch (line[3])
            {
                case 0x01: line = ReadBytes(6); break;
                case 0x03: line = ReadBytes(1); line = ReadBytes(line[0] + 2); break;
                case 0x04: line = ReadBytes(18); break;
                default: Server.Close(); throw new ProtocolViolationException();
            }
        }

        /// <summary>Asynchronously negotiates socks connection.</summary>
        public override ProxyAsyncResult BeginNegotiate(string host, int port, NegotiateCallback callback, IPEndPoint proxyEndPoint)
        {
            Callback = callback;
            Request = GetHostRequestBytes(host, port);
            Server.BeginConnect(proxyEndPoint, new AsyncCallback(OnConnect), Server);
            AsyncResult = new ProxyAsyncResult();
            return AsyncResult;
        }

        /// <summary>Asynchronously negotiates socks connection.</summary>
        public override ProxyAsyncResult BeginNegotiate(IPEndPoint remoteEP, NegotiateCallback callback, IPEndPoint proxyEndPoint)
        {
            Callback = callback;
            Request = GetEndPointRequestBytes(remoteEP);
            Server.BeginConnect(proxyEndPoint, new AsyncCallback(OnConnect), Server);
            AsyncResult = new ProxyAsyncResult();
            return AsyncResult;
        }

        private void OnConnect(IAsyncResult ar)
        {
            try { Server.EndConnect(ar); }
            catch (Exception e) { Callback(e); return; }
            try { Server.BeginSend(new byte[] { 0x05, 0x02, 0x00, 0x02 }, 0, 4, 0, new AsyncCallback(OnAuthMethodSent), Server); }
            catch (Exception e) { Callback(e); }
        }

        private void OnAuthMethodSent(IAsyncResult ar)
        {
            try { Server.EndSend(ar); }
            catch (Exception e) { Callback(e); return; }
            try 
            {
                ReceiveBuffer = new byte[1024];
                Received = 0;
                Server.BeginReceive(ReceiveBuffer, 0, ReceiveBuffer.Length, 0, new AsyncCallback(OnAuthMethodReceived), Server);
            }
            catch (Exception e) { Callback(e); }
        }

        private void OnAuthMethodReceived(IAsyncResult ar)
        {
            try 
            {
                Received += Server.EndReceive(ar);
                if (Received <= 0) throw new SocketException();
            }
            catch (Exception e) { Callback(e); return; }
            try 
            {
                if (Received < 2)
                {
                    Server.BeginReceive(ReceiveBuffer, Received,
                        ReceiveBuffer.Length - Received, 0, new AsyncCallback(OnAuthMethodReceived), Server);
                    return;
                }
                switch (ReceiveBuffer[1])
                {
                    case 0x00: { new NoAuthenticator(Server).BeginAuthenticate(new NegotiateCallback(OnAuthenticated)); } return;
                    case 0x02: { new UsernamePasswordAuthenticator(Server, Username, Password).BeginAuthenticate(new NegotiateCallback(OnAuthenticated)); } return;
                    default: Callback(new SocketException()); return;
                }
            }
            catch (Exception e) { Callback(e); }
        }

        private void OnAuthenticated(Exception error)
        {
            if (null != error) Callback(error);
            else try { Server.BeginSend(Request, 0, Request.Length, 0, new AsyncCallback(OnRequestSent), Server); }
                catch (Exception e) { Callback(e); }
        }

        private void OnRequestSent(IAsyncResult ar)
        {
            try { Server.EndSend(ar); }
            catch (Exception e) { Callback(e); return; }
            try 
            { 
                ReceiveBuffer = new byte[5];
                Received = 0;
                Server.BeginReceive(ReceiveBuffer, 0, ReceiveBuffer.Length, 0, new AsyncCallback(OnReplyReceived), Server);
            }
            catch (Exception e) { Callback(e); }
        }

        private void OnReplyReceived(IAsyncResult ar)
        {
            try { Received += Server.EndReceive(ar); }
            catch (Exception e) { Callback(e); return; }
            try 
            {
                if (Received == ReceiveBuffer.Length) ReadAddress(ReceiveBuffer);
                else Server.BeginReceive(ReceiveBuffer, Received,
                    ReceiveBuffer.Length - Received, 0, new AsyncCallback(OnReplyReceived), Server);
            }
            catch (Exception e) { Callback(e); }
        }

        private void ReadAddress(byte[] reply)
        {
            switch (reply[3])
            {
                case 0x01: ReceiveBuffer = new byte[5]; break;
                case 0x03: ReceiveBuffer = new byte[reply[4] + 2]; break;
                case 0x04: ReceiveBuffer = new byte[17]; break;
                default: throw new ProtocolViolationException();
            }
            Received = 0;
            Server.BeginReceive(ReceiveBuffer, 0, ReceiveBuffer.Length, 0, new AsyncCallback(OnAddressReceived), Server);
        }

        private void OnAddressReceived(IAsyncResult ar)
        {
            try { Received += Server.EndReceive(ar); }
            catch (Exception e) { Callback(e); return; }
            try 
            {
                if (Received == ReceiveBuffer.Length) Callback(null);
                else Server.BeginReceive(ReceiveBuffer, Received,
                       ReceiveBuffer.Length - Received, 0, new AsyncCallback(OnAddressReceived), Server);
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
