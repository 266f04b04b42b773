/*
 * Sends command text to the server by encoding each string and writing it to the socket in one
 * call, then flushing. Writes are serialized by locking the stream object, the same monitor that
 * guards the stored Imap reference. The string is sent exactly as given, so any line ending must
 * already be part of it.
 */
using System.Text;
using System.Net.Sockets;

namespace Veltario.Email
{
    // Description: extends the NetworkStream class to provide
    // write-methods to write to socket

    // Classes:
    // ImapOutputStream
    public class ImapOutputStream : NetworkStream
    {
        /// <summary>
        /// Gets or sets the Imap instance.
        /// </summary>
        /// <remarks>
        /// <para>This property specifies the instance of the Imap class with
        /// which the ImapOutputStream is used.</para>
        /// </remarks>
        /// <value>
        /// The instance of the Imap class with which the ImapOutputStream is
        /// used.
        /// </value>
        private Imap Imap
        {
            get
            {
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

        /// <summary>
        /// Only reached through the locked property.
        /// </summary>
        private Imap fieldImap = null;

        /// <summary>
        /// Initializes a new instance of the ImapOutputStream class.
        /// </summary>       
        /// <param name="client">
        /// The System.Net.Sockets.Socket that will be used.
        /// </param> 
        /// <param name="imap">
        /// The Veltario.Email.Imap used to connect the socket.
        /// </param> 
	    public ImapOutputStream(Imap imap, Socket client) : base(client)
        {
            // Assigned through the property, so it takes the lock like every later access.
            this.Imap = imap;
        }

        /// <summary>
        /// sends a line to the server
        /// </summary>
        /// <param name="line">
        /// The string to send.
        /// </param>   
	    public virtual void Write(string line) 
        {
            // Holding the lock across encode, write and flush keeps two concurrent lines from
            // interleaving their bytes on the wire.
            lock (this)
            {
		        // On .NET Framework, Encoding.Default is the machine's default code page, so
		        // non-ASCII characters depend on system settings; ASCII commands map one char to
		        // one byte.
		        byte[] bytes = Encoding.Default.GetBytes(line);
		        base.Write(bytes, 0, bytes.Length);
		        this.Flush();
            }
	    }
    }
}
