/*
 * Reads text lines from a connected socket by pulling one byte at a time from the underlying
 * NetworkStream, and keeps a reference to the Imap instance it serves. The Imap reference is
 * guarded by a lock on the stream object, so threads reading or setting it see a consistent value.
 * Each ReadLine call consumes bytes up to a line end, so successive calls return successive lines.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace Veltario.Email
{
    // Description: extends the NetworkStream class to provide
    // multiple read-method to read from input stream

    // Classes:
    // ImapInputStream
    public class ImapInputStream : NetworkStream
    {
        /// <summary>
        /// Gets or sets the Imap instance.
        /// </summary>
        /// <remarks>
        /// <para>This property specifies the instance of the Imap class with
        /// which the ImapInputStream is used.</para>
        /// </remarks>
        /// <value>
        /// The instance of the Imap class with which the ImapInputStream is
        /// used.
        /// </value>
        protected Imap Imap
        {
            get
            {
                // Locking on this shares the monitor with any other code that locks the same
                // stream instance.
                lock (this)
                {
                    return fieldImap;
                }
            }
            set
            {
                lock (this)
                {
                    fieldImap = value;
                }
            }
        }

        private Imap fieldImap = null;

        /// <summary>
        /// Initializes a new instance of the ImapInputStream class.
        /// </summary>       
        /// <param name="client">
        /// The System.Net.Sockets.Socket that will be used.
        /// </param> 
        /// <param name="imap">
        /// The Veltario.Email.Imap used to connect the socket.
        /// </param> 
	    public ImapInputStream(Imap imap, Socket client) : base(client)
        {
            // Stored through the property, so the assignment takes the same lock as later reads.
            Imap = imap;
            client.ReceiveTimeout = client.SendTimeout = imap.Timeout;
        }
			
        /// <summary>
        /// reads next character and if it's line feed, returns generated string
        /// </summary>          
	    public virtual string ReadLine() 
        {
		    int b;
		    StringBuilder sb = new StringBuilder();
		    // Each byte becomes one char, so only single-byte text decodes correctly; a multi-byte
		    // character comes back as several separate chars.
		    while((b = base.ReadByte()) != '\n') 
            {
			    // The LF ends the line and the CR before it is dropped: bytes "A1 OK\r\n"
			    // return "A1 OK". The end of the stream ends the read with an error.
			    if(b == -1) throw new System.IO.IOException("Connection closed by the server.");
			    sb.Append((Char)b);
		    }
		    return sb.ToString().TrimEnd('\r');
	    }
    }
}
