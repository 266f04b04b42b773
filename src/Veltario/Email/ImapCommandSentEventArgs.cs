/*
 * Wraps the command text sent to the server for event handlers; it is assigned once in the
 * constructor and read-only after that.
 */
using System;

namespace Veltario.Email
{
    // Descriptions: Provides data for the ImapCommandSent event.

    // Classes: 
    // ImapCommandSentEventArgs
    public class ImapCommandSentEventArgs : EventArgs
    {
        // The "command" data field holds the command that is sent to the
        // server.

        public readonly string Command = null;

        // This constructor initializes a new instance of the
        // ImapCommandSentEventArgs class using the specified command.
        public ImapCommandSentEventArgs(string command)
        {
            // The null initializer is always replaced here, even when the argument is itself null.
            this.Command = command;
        }
    }
}
