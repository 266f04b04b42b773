using System;
using System.Text;
using System.Collections;
using System.Globalization;

using Veltario.Email;

namespace Veltario.Email
{
	/// <summary>
	/// Represents a generic email email.
	/// </summary>
	[Serializable()]
	public class EmailMessage : MimeMessage
	{
		//<constructors/finalizers>
		/// <summary>
		/// Class constructor.
		/// </summary>
		public EmailMessage()
		{
			//set up some standard headers
			AddHeader(new MimeHeader("Date", GetDate4Header()));
			AddHeader(new MimeHeader("MIME-Version", "1.0"));
			AddHeader(new MimeHeader("Message-ID", GetMessageID()));
			AddHeader(new MimeHeader("Content-Transfer-Encoding", "quoted-printable"));
			
			//set up content info
			MimeHeader contentType = new MimeHeader("Content-Type", "text/plain");
			contentType.AddAttribute(new MimeHeaderAttr("charset", "us-ascii"));
			AddHeader(contentType);
		}
		
		/// <summary>
		/// Class constructor.
		/// </summary>
		public EmailMessage(string to, string from)
			: this()
		{
			AddHeader(new MimeHeader("To", to));
			AddHeader(new MimeHeader("From", from));
		}
		
		/// <summary>
		/// Class constructor.
		/// </summary>
		public EmailMessage(string to, string from, string subject, string body)
			: this()
		{
			AddHeader(new MimeHeader("To", to));
			AddHeader(new MimeHeader("From", from));
			AddHeader(new MimeHeader("Subject", subject));
			SetBody(body);
		}
		
		/// <summary>
		/// Class constructor.
		/// </summary>
		public EmailMessage(byte[] contents)
			: base(contents)
		{
		}

		/// <summary>
		/// Get the complete message.  The message will have attachments if they exist.
		/// </summary>
		/// <returns>A byte stream</returns>
		public override byte[] GetMessage()
		{
			MimeHeader bcc = GetHeader("Bcc");
			if(bcc != null)
			{
				MimeMessage msg = new MimeMessage(base.GetMessage());
				msg.RemoveHeader("Bcc");
				return msg.GetMessage();
			}
			else
				return base.GetMessage();
		}
		
		/// <summary>
		/// Set the content type of this message.  This method is used when setting an alternate
		/// content type.
		/// </summary>
		/// <param name="contentType">The new content type.</param>
		/// <param name="characterSet">The character set for the encoded text.</param>
		public void SetContentType(string contentType, string characterSet)
		{
			MimeHeader header = new MimeHeader("Content-Type", contentType);
			if(characterSet == null)
				header.AddAttribute(new MimeHeaderAttr("charset", "us-ascii"));
			else
				header.AddAttribute(new MimeHeaderAttr("charset", characterSet));
			AddReplaceHeader(header);
		}

		/// <summary>
		/// Set the content type of the email message.
		/// </summary>
		/// <param name="contentType">The new content type of this email.</param>
		public override void SetContentType(string contentType)
		{
			SetContentType(contentType, null);
		}

		/// <summary>
		/// Get the content type of this message.
		/// </summary>
		/// <returns>The content type.</returns>
		public override string GetContentType()
		{
			MimeHeader header = GetHeader("Content-Type");
			if(header == null)
				return null;
			else
				return header.Value;
		}

		/// <summary>
		/// Add an attachment to the email message.
		/// </summary>
		/// <param name="attachment">The attachment to the email.</param>
		public void AddAttachment(Attachment attachment)
		{
			try
			{
				IEnumerator enumerator = GetParts();
				if(!enumerator.MoveNext())
				{
					//copy these headers
					MimeHeader contentType        = GetHeader("Content-Type");
					MimeHeader contentEncoding    = GetHeader("Content-Transfer-Encoding");

					//new message for original body
					MimeMessage cont = new MimeMessage();
					if(contentType != null) cont.AddHeader(contentType);
					if(contentEncoding != null) cont.AddHeader(contentEncoding);

					//get body
					byte[] body    = GetBodyData();
					cont.SetBody(body);
					AddPart(cont);
				}
					
				SetBody(Encoding.GetEncoding("US-ASCII").GetBytes("This is a multi-part message in MIME format."));
				AddPart(attachment);
			}
			catch(Exception)
			{	throw new Exception("Unsupported encoding in AddAttachment"); }
		}


		/// <summary>
		/// Returns a list of any attachments found in the message, or formatted as a MIME message.
		/// </summary>
		public IEnumerator GetAttachments()
		{
			lock(this)
			{
				ArrayList list = ParseAttachments(this);
				return list.GetEnumerator();
			}
		}
			
		//<private functions>
		private ArrayList ParseAttachments(MimeMessage message)
		{
			IEnumerator enumerator = message.GetParts();
			ArrayList list = new ArrayList();
			
			if(enumerator.MoveNext())
			{
				enumerator.Reset();
				while(enumerator.MoveNext())
				{
					MimeMessage cont = (MimeMessage) enumerator.Current;
					Attachment attach = IsAttachment(cont);
					if(attach != null) list.Add(attach);
				}
			}
			else
			{
				Attachment attach = IsAttachment(message);
				if(attach != null) list.Add(attach);
			}
			return list;
		}

		private Attachment IsAttachment(MimeMessage message)
		{
			Attachment attach = null;
			
			MimeHeader contentType = message.GetHeader("Content-Type");
			MimeHeader contentDisp = message.GetHeader("Content-Disposition");

			if((contentType != null) && (contentType.Value.ToLower() == "multipart/appledouble"))
			{	//look for apple inlines
				IEnumerator enumerator = message.GetParts();
				while(enumerator.MoveNext())
				{
					MimeMessage m = (MimeMessage) enumerator.Current;
					MimeHeader ct = m.GetHeader("Content-Type");
					MimeHeader cd = m.GetHeader("Content-Disposition");

					if((ct != null)&&(ct.Value.ToLower() != "application/applefile"))
					{
						MimeHeaderAttr filename = null;
						if(cd != null) filename = cd.GetAttribute("filename");

						string theFilename = null;
						if(filename != null)
							theFilename = filename.Value;
						else
						{
							MimeHeaderAttr name = ct.GetAttribute("name");
							if(name != null)
								theFilename = MimeMessage.RemoveChar(name.Value, '\"');
						}

						byte[] filedata = m.GetBodyData();

						if(theFilename != null)
							attach = new Attachment(theFilename, filedata);
						else
							attach = new Attachment(filedata);
					}
						
				}
			}
			else if((contentType != null) && (contentType.Value.ToLower() == "message/rfc822"))
			{
				attach = new Attachment(message);
			}
			else if(contentDisp != null)
			{
				if(contentDisp.Value.ToLower() == "attachment")
					attach = new Attachment(message);
				else if(contentDisp.Value.ToLower() == "inline")
					attach = new Attachment(message);
			}


			return attach;
		}
		//</private>
		//<properties>
		/// <summary>
		/// The To email address header.
		/// </summary>
		public string To
		{
			get
			{
				lock(this)
				{	MimeHeader header = GetHeader("To"); return (header == null ? null : header.Value); }
			}
			set
			{
				lock(this)
				{	MimeHeader header = new MimeHeader("To", value); AddReplaceHeader(header); }
			}
		}
		
		/// <summary>
		/// The From email address header.
		/// </summary>
		public string From
		{
			get
			{
				lock(this)
				{	MimeHeader header = GetHeader("From"); return (header == null ? null : header.Value); }
			}
			set
			{
				lock(this)
				{	MimeHeader header = new MimeHeader("From", value); AddReplaceHeader(header); }
			}
		}
		
		/// <summary>
		/// The Reply-To email address header.
		/// </summary>
		public string ReplyTo
		{
			get
			{
				lock(this)
				{	MimeHeader header = GetHeader("Reply-To"); return (header == null ? null : header.Value); }
			}
			set
			{
				lock(this)
				{	MimeHeader header = new MimeHeader("Reply-To", value); AddReplaceHeader(header); }
			}
		}
		
		/// <summary>
		/// The Cc email address header.
		/// </summary>
		public string Cc
		{
			get
			{
				lock(this)
				{	MimeHeader header = GetHeader("Cc"); return (header == null ? null : header.Value); }
			}
			set
			{
				lock(this)
				{
					MimeHeader header = new MimeHeader("Cc", value);
					AddReplaceHeader(header);
				}
			}
		}
		
		/// <summary>
		/// The Bcc email address header.
		/// </summary>
		public string Bcc
		{
			get
			{
				lock(this)
				{	MimeHeader header = GetHeader("Bcc"); return (header == null ? null : header.Value); }
			}
			set
			{
				lock(this)
				{
					MimeHeader header = new MimeHeader("Bcc", value);
					AddReplaceHeader(header);
				}
			}
		}
		
		/// <summary>
		/// The email message subject header.
		/// </summary>
		public string Subject
		{
			get
			{
				lock(this)
				{	MimeHeader header = GetHeader("Subject"); return (header == null ? null : header.Value); }
			}
			set
			{
				lock(this)
				{	MimeHeader header = new MimeHeader("Subject", value); AddReplaceHeader(header); }
			}
		}
		
		/// <summary>
		/// The email message priority header.
		/// </summary>
		public int Priority
		{
			get
			{
				lock(this)
				{
					MimeHeader header = GetHeader("X-Priority");
					int retVal = 3;
					if(header != null)
					{
						try
						{
							StringTokenizer tok = new StringTokenizer(header.Value);
							retVal = Convert.ToInt32(tok.NextElement());
						}
						catch(Exception)
						{
							retVal = 3;
						}
					}
					else
					{
						MimeHeader h = GetHeader("X-MSMail-Priority");
						if(h != null)
						{
							string headerVal = h.Value;
							if(headerVal.ToLower() == "high")
								retVal = 1;
							else if(headerVal.ToLower() == "normal")
								retVal = 3;
							else if(headerVal.ToLower() == "low")
								retVal = 5;
							else
								retVal = 3;
						}
					}
					return retVal;
				}
			}
			set
			{
				lock(this)
				{
					switch(value)
					{
						case 1:
							AddReplaceHeader("X-Priority",      "1");
							AddReplaceHeader("X-MSMail-Priority", "High");
							break;
							
						case 5:
							AddReplaceHeader("X-Priority", "5");
							AddReplaceHeader("X-MSMail-Priority", "Low");
							break;
							
						default:
							AddReplaceHeader("X-Priority", "3");
							AddReplaceHeader("X-MSMail-Priority", "Normal");
							break;
					}
				}
			}
		}
		//</properties>
		
		//<methods>
		/// <summary>
		/// Sets the To header.
		/// </summary>
		/// <param name="to">The address(s) to send to (comma seperated).</param>
		/// <param name="characterEncoding">Any characters encoding</param>
		public void SetTo(string to, string characterEncoding)
		{
			MimeHeader header = new MimeHeader("To", to, characterEncoding);
			AddReplaceHeader(header);
		}
		
		/// <summary>
		/// Set the From header.
		/// </summary>
		/// <param name="from">The name of the person sending from.</param>
		/// <param name="characterEncoding">Any characters encoding</param>
		public void SetFrom(string from, string characterEncoding)
		{
			MimeHeader header = new MimeHeader("From", from, characterEncoding);
			AddReplaceHeader(header);
		}
		
		/// <summary>
		/// Set the Reply-To header.
		/// </summary>
		/// <param name="replyto">The address(s) to reply to (comma seperated).</param>
		/// <param name="characterEncoding">Any characters encoding</param>
		public void SetReplyTo(string replyto, string characterEncoding)
		{
			MimeHeader header = new MimeHeader("Reply-To", replyto, characterEncoding);
			AddReplaceHeader(header);
		}
		
		/// <summary>
		/// Set the Cc header
		/// </summary>
		/// <param name="cc">The address(s) to carbon copy (comma seperated).</param>
		/// <param name="characterEncoding">Any characters encoding</param>
		public void SetCc(string cc, string characterEncoding)
		{
			MimeHeader header = new MimeHeader("Cc", cc, characterEncoding);
			AddReplaceHeader(header);
		}
		
		/// <summary>
		/// Sets the Bcc header.
		/// </summary>
		/// <param name="Bcc">The address(s) to blind carbon copy to (comma seperated).</param>
		/// <param name="characterEncoding">Any characters encoding</param>
		public void SetBcc(string Bcc, string characterEncoding)
		{
			MimeHeader header = new MimeHeader("Bcc", Bcc, characterEncoding);
			AddReplaceHeader(header);
		}
		
		/// <summary>
		/// Sets the Subject header.
		/// </summary>
		public void SetSubject(string subject, string characterEncoding)
		{
			MimeHeader header = new MimeHeader("Subject", subject, characterEncoding);
			AddReplaceHeader(header);
		}

		/// <summary>
		/// Get the date string from the message.
		/// </summary>
		/// <returns>The date string</returns>
		public string GetDate()
		{
			MimeHeader header = GetHeader("Date");
			if(header == null) return null;
			return header.Value;
		}

		/// <summary>
		/// Get the date as a <b>System.DateTime</b> object.
		/// </summary>
		/// <param name="culture">The locale specific culture</param>
		/// <returns>A <b>System.DateTime</b> object</returns>
		public DateTime GetDate(CultureInfo culture)
		{
			string date = GetDate();
			
			if(!date.EndsWith("GMT")) date += " GMT";
			string format = "ddd, d MMM yyyy HH:mm:ss zzz 'GMT'";
			if(culture == null) culture = new CultureInfo("en-US");
			return DateTime.ParseExact(date, format, culture);
		}

		/// <summary>
		/// Return the body of the email message.  This is overloaded to support multipart messages.
		/// </summary>
		/// <returns>The string that represents the body; null if there is no body.</returns>
		public override string GetBody()
		{
			string retVal = null;

			string contentType = GetContentType();
			if((contentType != null) &&
				((contentType.ToLower() == "multipart/mixed") ||
				 (contentType.ToLower() == "multipart/alternative") ||
				 (contentType.ToLower() == "multipart/related")))
				retVal = GetBody(this);
			else
				retVal = base.GetBody();
			
			return retVal;
		}
		
		private string GetBody(MimeMessage message)
		{
			string retVal = null;
			
			IEnumerator enumerator = message.GetParts();
			if(enumerator.MoveNext())
			{
				MimeMessage part          = (MimeMessage) enumerator.Current;
				string      contentType   = "" + part.GetContentType();
				
				if((contentType.ToLower() == "multipart/mixed") || (contentType.ToLower() == "multipart/alternative"))
					retVal = GetBody(part);
				else
					retVal = part.GetBody();
			}			
			else
				retVal = message == this ? base.GetBody() : message.GetBody();
			
			return retVal;
		}
		//</methods>

		//<private methods>
		private string GetMessageID()
		{
			//a message made within the same tick of the clock as the one before gets the next number
			lock(typeof(EmailMessage))
			{
				lastTicks = Math.Max(lastTicks + 1, DateTime.Now.Ticks);
				return "<2.4." + lastTicks + "@localhost>";
			}
		}
		
		private string GetDate4Header()
		{
			string retVal = null;
			
			//use a fixed culture for the header format
			CultureInfo fmt = new CultureInfo("en-US", false);

			retVal = DateTime.Now.ToString("ddd, dd MMM yyyy HH\':\'mm\':\'ss zzz", fmt);
			//the offset as hours and minutes without the colon, e.g. +0530
			retVal = retVal.Remove(retVal.Length - 3, 1);
			return retVal;
		}
		//</private methods>

		//<private attributes>
		private static TimeZone timeZone = TimeZone.CurrentTimeZone;
		private static long lastTicks = 0;
		//</private attributes>
	}
}
