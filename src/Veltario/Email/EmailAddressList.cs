using System;
using System.Text;
using System.Collections;

namespace Veltario.Email
{
	/// <summary>
	/// A list of <see cref="EmailAddress"/>s.
	/// </summary>
	public class EmailAddressList
	{
		private const char	 c_chQuote = '\"';
		private const char	 c_chComma = ',';
		private const char	 c_chAt    = '@';
		private const char	 c_chOpen  = '(';
		private const char	 c_chClose = ')';

		//member variables
		private ArrayList e_addresses = new ArrayList();

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="list">A list of comma delimmited email addresses.</param>
		public EmailAddressList(string list)
		{
			if(list != null)
				ParseAddresses(list);
		}
		
		/// <summary>
		/// Returns a list of all email addresses in this email message.
		/// </summary>
		/// <returns>An email address enumeration</returns>
		public IEnumerator GetEmailAddresses() { return e_addresses.GetEnumerator(); }

		//<private functions>

		/// <summary>
		/// Splits a comma delimited list into email addresses.
		/// </summary>
		private void ParseAddresses(string all)
		{
			bool  in_comment        = false;
			bool  continue_comment  = false;
			bool  in_closing        = false;
			bool  in_domain         = false;
			bool  in_quote          = false;
			StringBuilder  address_buf   = new StringBuilder();
			
			for(int i = 0; i < all.ToCharArray().Length; i++)
			{
				char c = all.ToCharArray()[i];
				
				switch(c)
				{
					case c_chQuote:
						if(in_quote)
							in_closing = true;
						else
							in_quote = true;
						address_buf.Append(c);
						break;
					
					case c_chOpen:
						in_comment = true;
						address_buf.Append(c);
						break;
					
					case c_chClose:
						continue_comment = true;
						address_buf.Append(c);
						break;
					
					case c_chComma:
						if(!in_domain)
							address_buf.Append(c);
						else if(in_quote && !in_closing)
							address_buf.Append(c);
						else if(in_comment && !continue_comment)
							address_buf.Append(c);
						else
						{
							e_addresses.Add(new EmailAddress(address_buf.ToString().Trim()));

							//reset variables
							in_comment       = false;
							continue_comment = false;
							in_closing       = false;
							in_domain        = false;
							in_quote         = false;
							address_buf = new StringBuilder();
						}
						break;
					
					case c_chAt:
						in_domain = true;
						address_buf.Append(c);
						break;
					
					default:
						address_buf.Append(c);
						break;
				}
			}
				
			//if the buf has info add it
			string remainder = address_buf.ToString().Trim();
			if(remainder.Length > 0)
				e_addresses.Add(new EmailAddress(remainder));
		}

	}
}
