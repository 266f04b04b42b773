/*
 * Carries the name of the host from which the application disconnected; the field is set only by
 * the constructor and cannot change afterwards.
 */
using System;

namespace Veltario.Email
{
    // Descriptions: Provides data for the ImapDisconnected event.

    // Classes: 
    // ImapDisconnectedEventArgs
    public class ImapDisconnectedEventArgs : EventArgs
    {
        // The "host" data field holds the name of the server host to which an
        // application is disconnected.

        public readonly string Host;

        // This constructor initializes a new instance of the
        // ImapDisconnectedEventArgs class using the specified name of the server
        // host.
        public ImapDisconnectedEventArgs(string host)
        {
            // No check is made, so a null host is stored as given.
            this.Host = host;
        }
    }
}
