using System;

namespace Veltario.Email
{	
 	/// <summary>
	/// This class holds information about individual messages.
	/// </summary>
    [Serializable]
    public class ImapMessage
    {
        /// <summary>
        /// Create a new message object.
        /// </summary>
        /// <param name="message">Email message object.</param>
        /// <param name="id">Message Id.</param>
        /// <param name="flags">Message flags.</param>
        public ImapMessage(EmailMessage message, int id, string flags)
        {
            this.message = message;
            this.id = id;

            while(flags != null)
            {
                this.flags = flags.ToLower();
                break;
            }
        }

        /// <summary>Test if a message has been "seen".</summary>
        public bool IsSeen() => Check("\\seen");
        /// <summary>Test if a message is recent.</summary>
        public bool IsRecent() => Check("\\recent");
        /// <summary>Test if a message is a draft.</summary>
        public bool IsDraft() => Check("\\draft");
        /// <summary>Test if a message is deleted.</summary>
        public bool IsDeleted() => Check("\\deleted");
        /// <summary>Test if a message has been answered.</summary>
        public bool IsAnswered() => Check("\\answered");
        /// <summary>Gets the email message object.</summary>
        public EmailMessage GetMessage() => message;
        /// <summary>Gets the message's Id.</summary>
        public int GetId() => id;

        private bool Check(string flag)
        {
            if (flags == null) return false;
            return flags.IndexOf(flag) != -1;
        }

        private EmailMessage message;
        private int id;
        private string flags = null;
    }
}
