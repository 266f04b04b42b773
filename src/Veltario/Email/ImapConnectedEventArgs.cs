/*
 * Carries the host name and port of the server once a connection is made; both are set once in the
 * constructor and are read-only afterwards.
 */
using System;

namespace Veltario.Email
{
    // Descriptions: Provides data for the ImapConnected event.

    // Classes: 
    // ImapConnectedEventArgs
    public class ImapConnectedEventArgs : EventArgs
    {
        // The "host" and "port" data fields hold the host name and TCP/IP port
        // number of the server to which an application is connected.

        public readonly string Host = null;

        /// <summary>
        /// The initializer value 110 never survives construction, because the only constructor
        /// always overwrites Port with its argument.
        /// </summary>
        public readonly int Port = 110;

        // This constructor initializes a new instance of the
        // ImapConnectedEventArgs class using the specified name of the server
        // host and TCP/IP port number.
        public ImapConnectedEventArgs(string host, int port)
        {
            Host = host;
            Port = port;
        }
    }
}
