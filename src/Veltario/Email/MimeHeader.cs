using System;
using System.Collections;
using System.Text;
using Veltario.Util;

namespace Veltario.Email
{
	/// <summary>
	/// One header of a MIME message: a name, a value and, for Content-Type and Content-Disposition,
	/// the ";"-separated attributes that follow the value (see <see cref="MimeHeaderAttr"/>).
	/// </summary>
	[Serializable]
	public class MimeHeader
	{
		private string name = "";
		private string val = "";
		private ArrayList attributes = new ArrayList();

		/// <summary>
		/// Creates an empty header, to be filled by <see cref="Parse"/>.
		/// </summary>
		public MimeHeader()
		{
		}

		/// <summary>
		/// Creates a header. The attributes of a Content-Type or Content-Disposition value are split off.
		/// </summary>
		/// <param name="name">Header name</param>
		/// <param name="val">Header value</param>
		public MimeHeader(string name, string val)
		{
			Name = name.Trim();
			SetValue(val == null ? "" : val.Trim());
		}

		/// <summary>
		/// Creates a header whose value is encoded according to RFC 2047 with the given character set.
		/// </summary>
		/// <param name="name">Header name</param>
		/// <param name="val">Header value</param>
		/// <param name="charset">Character set of the encoded value</param>
		public MimeHeader(string name, string val, string charset)
		{
			Name = name.Trim();
			Value = RFC2047Encoder.Encode(val.Trim(), charset, Name.Length + 2);
		}

		/// <summary>
		/// Gets or sets the header name.
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Gets or sets the raw value without its attributes; it may be encoded according to RFC 2047.
		/// </summary>
		public string Value
		{
			get { return val; }
			set { val = value; }
		}

		/// <summary>
		/// Returns the attribute of that name (ignoring case), or null.
		/// </summary>
		public MimeHeaderAttr GetAttribute(string name)
		{
			foreach (MimeHeaderAttr attr in attributes)
				if (string.Compare(attr.Name, name, true) == 0)
					return attr;
			return null;
		}

		/// <summary>
		/// Adds an attribute, replacing one of the same name.
		/// </summary>
		public void AddAttribute(MimeHeaderAttr attr)
		{
			MimeHeaderAttr old = GetAttribute(attr.Name);
			if (old != null)
				attributes[attributes.IndexOf(old)] = attr;
			else
				attributes.Add(attr);
		}

		/// <summary>
		/// Reads an unfolded header line "Name: value; attr=value".
		/// </summary>
		public void Parse(ByteBuffer buffer)
		{
			string line = buffer.ToString("US-ASCII");
			int colon = line.IndexOf(':');
			Name = colon == -1 ? "" : line.Substring(0, colon).Trim();
			attributes.Clear();
			SetValue(line.Substring(colon + 1).Trim());
		}

		/// <summary>
		/// True when the header has a name.
		/// </summary>
		public bool IsValid()
		{
			return Name != null && Name.Length > 0;
		}

		/// <summary>
		/// Returns the header as it is written in a message, folded before white space so that
		/// lines keep within 76 characters where possible (without the final CRLF).
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(Name + ": " + Value);
			foreach (MimeHeaderAttr attr in attributes)
				sb.Append("; " + attr);
			string line = sb.ToString(), folded = "";
			for (int min = Name.Length + 2; line.Length > 76; min = 1)
			{
				int at = line.LastIndexOf(' ', 76);
				if (at < min)
					break;
				folded += line.Substring(0, at) + "\r\n";
				line = line.Substring(at);
			}
			return folded + line;
		}

		/// <summary>
		/// Sets the value; Content-Type and Content-Disposition values have their attributes split off
		/// at the semicolons outside quotes.
		/// </summary>
		private void SetValue(string text)
		{
			string lower = Name.ToLower();
			if (lower != "content-type" && lower != "content-disposition")
			{
				Value = text;
				return;
			}
			bool quoted = false;
			int start = 0;
			for (int i = 0; i <= text.Length; i++)
			{
				if (i < text.Length && text[i] == '"')
					quoted = !quoted;
				else if (i == text.Length || (text[i] == ';' && !quoted))
				{
					string part = text.Substring(start, i - start).Trim();
					if (start == 0)
						Value = part;
					else if (part.Length > 0)
						AddAttribute(new MimeHeaderAttr(part));
					start = i + 1;
				}
			}
		}
	}
}
