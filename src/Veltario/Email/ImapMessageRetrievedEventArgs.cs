/*
 * Passes one retrieved EmailMessage to event handlers; the reference is fixed at construction and
 * cannot be pointed elsewhere later.
 */
using System;

namespace Veltario.Email
{
    // Descriptions: Provides data for the ImapMessageRetrieved event.

    // Classes: 
    // ImapMessageRetrievedEventArgs
    public class ImapMessageRetrievedEventArgs : EventArgs
    {
        // The "message" data field holds the email message that an application
        // retrieves from a mailbox on the server.

        public readonly EmailMessage Message = null;

        // This constructor initializes a new instance of the
        // ImapMessageRetrievedEventArgs class using the specified email
        // message.
        public ImapMessageRetrievedEventArgs(EmailMessage message)
        {
            // The field keeps a reference to the message rather than a copy, so changes made
            // through it are visible to every handler.
            this.Message = message;
        }
    }
}
