using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Veltario.Util.Proxy
{
    /// <summary>
    /// Socks4 proxy implementation: a CONNECT request with the destination's port, IPv4 address
    /// and the user id, answered by an 8-byte reply whose second byte is 90 when granted.
    /// </summary>
    internal sealed class Socks4Client : ProxyClientBase
    {
        /// <summary>
        /// Initializes a new Socks4 proxy client.
        /// </summary>
        /// <param name="server">The proxy.</param>
        /// <param name="user">The user id sent with the request.</param>
        public Socks4Client(Socket server, string user) : base(server, user)
        {
        }

        private byte[] GetEndPointRequestBytes(IPEndPoint remoteEP)
        {
            if (null == remoteEP) throw new ArgumentNullException();
            byte[] user = Encoding.ASCII.GetBytes(User);
            byte[] buffer = new byte[9 + user.Length];
            buffer[0] = 0x04;
            buffer[1] = 0x01;
            Array.Copy(EncodePort(remoteEP.Port), 0, buffer, 2, 2);
            Array.Copy(ToLittleEndianBytes(remoteEP.Address.Address), 0, buffer, 4, 4);
            Array.Copy(user, 0, buffer, 8, user.Length);
            return buffer;
        }

        private void CheckReply(byte[] reply)
        {
            if (reply[1] != 90)
            {
                Socket.Close();
                throw new ProxyException(reply[1]);
            }
        }

        /// <summary>Negotiates the connection; the host name is resolved here, as SOCKS4 takes an address.</summary>
        public override void Negotiate(string host, int port) => Negotiate(new IPEndPoint(ProxySocket.Resolve(host), port));

        /// <summary>Negotiates the connection.</summary>
        public override void Negotiate(IPEndPoint remoteEP)
        {
            Socket.Send(GetEndPointRequestBytes(remoteEP));
            CheckReply(ReceiveExactly(8));
        }

        /// <summary>Asynchronously negotiates the connection.</summary>
        public override ProxyAsyncResult BeginNegotiate(string host, int port, ErrorHandler callback, IPEndPoint proxyEndPoint)
            => BeginNegotiate(new IPEndPoint(ProxySocket.Resolve(host), port), callback, proxyEndPoint);

        /// <summary>
        /// Asynchronously negotiates the connection: once connected to the proxy, the request and
        /// its 8-byte reply are exchanged on the connect callback's thread.
        /// </summary>
        public override ProxyAsyncResult BeginNegotiate(IPEndPoint remoteEP, ErrorHandler callback, IPEndPoint proxyEndPoint)
        {
            destination = remoteEP;
            ProxyAsyncResult result = BeginResult(callback);
            Socket.BeginConnect(proxyEndPoint, new AsyncCallback(OnConnect), Socket);
            return result;
        }

        private void OnConnect(IAsyncResult ar)
        {
            try
            {
                Socket.EndConnect(ar);
                Negotiate(destination);
            }
            catch (Exception e) { Callback(e); return; }
            Callback(null);
        }

        private IPEndPoint destination;
    }
}
