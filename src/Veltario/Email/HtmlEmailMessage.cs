using System;
using System.IO;
using System.Data;
using System.Net;
using System.Text;

namespace Veltario.Email
{
	/// <summary>
	/// An email message with a text and an HTML alternative and embedded images.
	/// </summary>
	public class HtmlEmailMessage : EmailMessage
	{
		private DataTable e_embeds      = null;
		private string    e_textBody    = "";
		private string    e_htmlBody    = "";
		
		private bool      first_attempt = true;
		
		/// <summary>
		/// Class constructor.
		/// </summary>
		public HtmlEmailMessage()
		{
			InternalStorage();
		}

		/// <summary>
		/// Sets the message body using the supplied text as the message.
		/// </summary>
		/// <param name="textBody">The text to set the body to.</param>
		public void SetTextBody(string textBody)
		{
			e_textBody = textBody;
		}

		/// <summary>
		/// Sets the message body using the supplied HTML as the message.
		/// </summary>
		/// <param name="htmlBody">The HTML to set the body to.</param>
		public void SetHtmlBody(string htmlBody)
		{
			e_htmlBody = htmlBody;
		}
		
		/// <summary>
		/// Sets the message body using the HTML in the supplied file as the message.
		/// </summary>
		/// <param name="htmlBody">The file holding the HTML.</param>
		public void SetHtmlBody(FileInfo htmlBody)
		{
			using(StreamReader reader = new StreamReader(htmlBody.FullName))
				e_htmlBody = reader.ReadToEnd();
		}
		
		/// <summary>
		/// Sets the message body using the text in the supplied file as the message.
		/// </summary>
		/// <param name="textBody">The file holding the text.</param>
		public void SetTextBody(FileInfo textBody)
		{
			using(StreamReader reader = new StreamReader(textBody.FullName))
				e_textBody = reader.ReadToEnd();
		}

		/// <summary>
		/// Adds an embedded image in the HTML message.
		/// </summary>
		/// <param name="url">The URL of the image.</param>
		/// <param name="id">The ID of the image; accessed as cid from the HTML.</param>
		public void Embed(string url, string id)
		{
			StoreEmbed(id, url, null);
		}
		
		/// <summary>
		/// Adds an embedded image in the HTML message.
		/// </summary>
		/// <param name="file">The file of the image.</param>
		/// <param name="id">The ID of the image; accessed as cid from the HTML.</param>
		public void Embed(FileInfo file, string id)
		{
			StoreEmbed(id, String.Empty, file);
		}
		
		/// <summary>
		/// Returns the complete message with all text and embedded images.
		/// </summary>
		/// <returns>
		/// The HTML message with text and embedded images; this data can be stored as text and
		/// displayed in any client that supports HTML.
		///</returns>
		public override byte[] GetMessage()
		{
			if(first_attempt)
			{
				MimeMessage mainMessage = new MimeMessage();
				mainMessage.SetContentType("multipart/alternative");
				
				//Add the text message
				try
				{
					MimeMessage message = new MimeMessage();
					message.SetContentType("text/plain");

					MimeHeader encoding = new MimeHeader("Content-Transfer-Encoding", "BASE64");
					message.AddHeader(encoding);

					//Add the text as the body
					message.SetBody(e_textBody, "utf-8");
					
					//Add the body to the overall message
					mainMessage.AddPart(message);
				}
				catch(Exception e)
				{ Console.Write(e.Message); }
				
				//Add the HTML message
				try
				{
					MimeMessage message = new MimeMessage();
					message.SetContentType("text/html");

					MimeHeader encoding = new MimeHeader("Content-Transfer-Encoding", "BASE64");
					message.AddHeader(encoding);

					//Add the HTML as the body
					message.SetBody(e_htmlBody, "utf-8");
					
					//Add the body to the overall message
					mainMessage.AddPart(message);
				}
				catch(Exception e)
				{ Console.Write(e.Message); }

				//Add the mainMessage as an attachment
				int partCount = parts.Count;
				AddPart(mainMessage);
				
				//Add the embedded images
				try
				{
					foreach(DataRow row in e_embeds.Rows)
					{
						string type = null;
						Stream stream = null;
						MemoryStream memOut = new MemoryStream();

						string url = row["url"].ToString();
						string id = row["id"].ToString();

						if(url != string.Empty)
						{
							//Connect to the URL
							Uri uri     = new Uri(url);
							WebRequest request = WebRequest.Create(uri);
							stream = request.GetResponse().GetResponseStream();
					
							//Determine the type from the URL
							type = Attachment.GetMIMEType(uri.AbsolutePath);
						}
						else if(row["file"] != null)
						{
							FileInfo file = (FileInfo) row["file"];
							stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read);
							type = Attachment.GetMIMEType(file.FullName);
						}

						//Save the response
						int ch = 0;
						while((ch = stream.ReadByte()) != -1)
						{
							memOut.WriteByte(Convert.ToByte(ch));
						}

						stream.Close();
					
						MimeMessage message = new MimeMessage();
						if(type == null)
							type = "application/x-unknown";
						message.SetContentType(type);
						message.AddHeader("Content-ID", "<" + id + ">");
						MimeHeader encoding = new MimeHeader("Content-Transfer-Encoding", "BASE64");
						message.AddHeader(encoding);
						message.SetBody(memOut.ToArray());
						
						AddPart(message);
					}
				}
				catch(Exception)
				{
					//Without an image there is no message; the parts go, so the next call builds them again
					parts.RemoveRange(partCount, parts.Count - partCount);
					throw;
				}
				
				//The parts are only built once
				first_attempt = false;
			}

			return base.GetMessage();
		}
		
		private byte[] ConvertFileToByte(FileInfo file)
		{
			FileStream fileOut = null;
			MemoryStream memOut = null;

			try
			{
				fileOut = new FileStream(file.FullName, FileMode.Open, FileAccess.Read);

				memOut = new MemoryStream();

				int ch = 0;
				while((ch = fileOut.ReadByte()) != -1)
				{
					memOut.WriteByte(Convert.ToByte(ch));
				}
			}
			finally { fileOut.Close(); }
			
			return memOut.ToArray();
		}

		private void InternalStorage()
		{
			//Create columns for embedded image storage
			e_embeds = new DataTable();
			e_embeds.Columns.Add("id", Type.GetType("System.String"));
			e_embeds.Columns.Add("url", Type.GetType("System.String"));
			e_embeds.Columns.Add("file", Type.GetType("System.Object"));
		}
		
		private void StoreEmbed(string id, string url, FileInfo file)
		{
			DataRow row = e_embeds.NewRow();
			row["id"] = id;
			row["url"] = url;
			
			if(file!=null)
				row["file"] = file;
			else
				row["file"] = DBNull.Value;
			
			e_embeds.Rows.Add(row);
			e_embeds.AcceptChanges();
		}
	}
}
