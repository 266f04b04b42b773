/*
 * Wraps one piece of response text received from the server so event handlers can read it; the
 * text is stored unchanged and never reassigned.
 */
using System;

namespace Veltario.Email
{
    // Descriptions: Provides data for the ImapDataReceived event.

    // Classes: 
    // ImapDataReceivedEventArgs
    public class ImapDataReceivedEventArgs : EventArgs
    {
        // The "response" data field represents the response data received from
        // the server.

        public readonly string Response;

        // This constructor initializes a new instance of the
        // ImapDataReceivedEventArgs class using the specified response.
        public ImapDataReceivedEventArgs(string response)
        {
            // A null response is stored as is, so handlers must allow for it.
            this.Response = response;
        }
    }
}
