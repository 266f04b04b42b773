using System;

namespace Veltario.Email
{
    // Descriptions: Represents errors that occur during Imap operations.

    // Classes: 
    // ImapException
    public class ImapException : Exception
    {
        // This constructor initializes a new instance of ImapException
        // class using the specified exception message.
        public ImapException(string msg) 
            : base(msg)
        {
        }

        // This constructor initializes a new instance of ImapException
        // class using the specified exception message and exception cause.
        public ImapException(string msg, Exception cause) 
            : base(msg, cause)
        {
        }
    }
}
