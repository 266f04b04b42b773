/*
 * Provides the shared groundwork for clients that negotiate a connection through a SOCKS proxy
 * over a socket already connected to that proxy. Derived classes supply synchronous and
 * asynchronous Negotiate methods for either a host name and port or an IP endpoint. They build
 * requests with the byte helpers here: a two-byte port, a four-byte little-endian number, and a
 * blocking read of an exact reply length. Async state lives in PendingResult, ResponseBuffer, BufferOffset
 * and Callback, which a subclass fills in as the exchange proceeds.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Veltario.Util.Proxy
{
    abstract internal class ProxyClientBase
    {
        /// <summary>
        /// Initializes a new instance of the ProxyClientBase class.
        /// </summary>
        /// <param name="server">
        /// Client socket which has connected to the proxy server.
        /// </param>
        /// <param name="user">
        /// Authentication username.
        /// </param>
        public ProxyClientBase(Socket server, string user)
        {
            // Both assignments go through the property setters, so a null socket or user makes the
            // constructor throw ArgumentNullException.
            Socket = server;
            User = user;
        }

        abstract public void Negotiate(string host, int port);

        abstract public void Negotiate(IPEndPoint remoteEP);

        abstract public ProxyAsyncResult BeginNegotiate(
            IPEndPoint remoteEP, ErrorHandler callback, IPEndPoint proxyEndPoint);

        abstract public ProxyAsyncResult BeginNegotiate(
            string host, int port, ErrorHandler callback, IPEndPoint proxyEndPoint);

        protected byte[] EncodePort(int number)
        {
            byte[] bytes = new byte[2];
            // High byte first: port 1080 gives 4 and 56, since 4*256+56 = 1080; only 0 to 65535
            // round-trips through the two bytes.
            bytes[0] = (byte)(number / 256);
            bytes[1] = (byte)(number % 256);
            return bytes;
            
        }

        protected byte[] ToLittleEndianBytes(long number)
        {
            byte[] bytes = new byte[4];
            // Least significant byte first: 0x01020304 gives 4, 3, 2, 1; only 0 to 4294967295 maps
            // cleanly into the four bytes.
            bytes[0] = (byte)(number % 256);
            bytes[1] = (byte)(number / 256 % 256);
            bytes[2] = (byte)(number / 65536 % 256);
            bytes[3] = (byte)(number / 16777216);
            return bytes;
        }

        protected byte[] ReceiveExactly(int count)
        {
            // A zero or negative count is rejected with ArgumentException before any read.
            if (count <= 0)
                throw new ArgumentException();

            byte[] bytes = new byte[count];
            int receivedCount = 0;
            // Socket.Receive may return fewer bytes than asked, so the loop keeps reading into the
            // rest of the buffer and blocks until count bytes have arrived.
            while (receivedCount != count)
            {
                int received = Socket.Receive(bytes, receivedCount, count - receivedCount, SocketFlags.None);
                if (received <= 0)
                    throw new SocketException((int)SocketError.ConnectionReset);
                receivedCount += received;
            }

            return bytes;
        }

        /// <summary>
        /// Ends an asynchronous receive on Socket; a closed connection (0 bytes) throws
        /// SocketException instead of letting the caller ask again forever.
        /// </summary>
        protected int EndReceive(IAsyncResult ar)
        {
            int received = Socket.EndReceive(ar);
            if (received <= 0)
                throw new SocketException((int)SocketError.ConnectionReset);
            return received;
        }

        /// <summary>
        /// Starts PendingResult for an asynchronous negotiation and sets Callback to hand the
        /// outcome to the given callback, then complete the result.
        /// </summary>
        protected ProxyAsyncResult BeginResult(ErrorHandler callback)
        {
            ProxyAsyncResult result = new ProxyAsyncResult();
            result.Begin(null);
            PendingResult = result;
            Callback = delegate(Exception error)
            {
                try { callback(error); }
                finally { result.Complete(); }
            };
            return result;
        }

        /// <summary>
        /// Gets the client socket specified when creating this object.
        /// </summary>
        /// <value>
        /// The client socket.
        /// </value>
        protected Socket Socket
        {
            get { return server; }

            set
            {
                if (value == null)
                    throw new ArgumentNullException();
        
                server = value;
            }
        }

        /// <summary>
        /// Gets the string identifying the authentication username.
        /// </summary>
        /// <value>
        /// Authentication user identifier.
        /// </value>
        protected string User
        {
            get { return user; }

            set
            {
                if (value == null)
                    throw new ArgumentNullException();
               
                user = value;
            }
        }

        /// <summary>
        /// PendingResult, ResponseBuffer and BufferOffset are plain accessors with no checks, unlike Socket
        /// and User.
        /// </summary>
        protected ProxyAsyncResult PendingResult
        {
            get { return asyncResult; }

            set { asyncResult = value; }
        }

        protected byte[] ResponseBuffer
        {
            get { return buffer; }

            set { buffer = value; }
        }

        /// <summary>
        /// BufferOffset reads and writes the bufferOffset field; nothing in this class uses it.
        /// </summary>
        protected int BufferOffset
        {
            get { return bufferOffset; }

            set { bufferOffset = value; }
        }


        private Socket server;

        private string user;

        private ProxyAsyncResult asyncResult;
        
        private byte[] buffer;
        
        private int bufferOffset;

        /// <summary>
        /// Callback is a protected field that nothing in this class sets.
        /// </summary>
        protected ErrorHandler Callback;
    }
}
