using System;
using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Connection.Channels
{
	/// <summary>
	/// The data of a "pty-req" channel request (RFC 4254 section 6.2).
	/// </summary>
	public class PtyData
	{
		/// <summary>
		/// Creates the data of a pseudo-terminal request.
		/// </summary>
		/// <param name="term">the TERM value, such as vt100.</param>
		/// <param name="charWidth">the width in characters.</param>
		/// <param name="charHeight">the height in rows.</param>
		/// <param name="pixelWidth">the width in pixels.</param>
		/// <param name="pixelHeight">the height in pixels.</param>
		/// <param name="modes">the encoded terminal modes; null for none.</param>
		public PtyData(string term, long charWidth, long charHeight, long pixelWidth, long pixelHeight, byte[] modes)
		{
			Assert.NotNull(term);
			this.term = term;
			this.charWidth = charWidth;
			this.charHeight = charHeight;
			this.pixelWidth = pixelWidth;
			this.pixelHeight = pixelHeight;
			this.modes = modes != null ? modes : new byte[0];
		}

		/// <summary>The request type.</summary>
		public string Type
		{
			get
			{
				return "pty-req";
			}
		}

		/// <summary>Returns the request data.</summary>
		public byte[] ToArray()
		{
			SshMemoryWriter writer = new SshMemoryWriter();
			writer.WriteString(term);
			writer.WriteUint32(charWidth);
			writer.WriteUint32(charHeight);
			writer.WriteUint32(pixelWidth);
			writer.WriteUint32(pixelHeight);
			writer.WriteString(modes);
			return writer.ToArray();
		}

		private readonly string term;
		private readonly long charWidth;
		private readonly long charHeight;
		private readonly long pixelWidth;
		private readonly long pixelHeight;
		private readonly byte[] modes;
	}
}
