using Veltario.Ssh.Util;
using Veltario.Util;

using System;
using System.Collections;
using System.Text;

namespace Veltario.Sftp.Packets
{
	/**
	 * Represents a "SSH_FXP_VERSION" packet.
	 *
	 * @version 2.1
	 *
	 * @see <pre>
	 * SSH_FXP_VERSION
	 * byte      SSH_FXP_VERSION
	 * uint32    version
	 * &lt;extension-data&gt;
	 * </pre>
	 */
	public class SshFxpVersion : Packet
	{
		/**
		 * Packet type.
		 */
		public const byte TYPE = 2;

		/**
		 * Constructor.
		 */
		public SshFxpVersion()
			: base(SshFxpVersion.TYPE)
		{
		}

		//
		// Pattern
		//
		private long version = 0;
		private IDictionary extensions = new Hashtable();

		//
		// attribute accessors/modifiers.
		//
		public long Version
		{
			get
			{
				return version;
			}
			set
			{
				version = value;
			}
		}

		public byte[] this[string name]
		{
			get
			{
				return extensions[name] as byte[];
			}
			set
			{
				Assert.NotNull(value);
				if (this.extensions.Contains(name) == true)
				{
					extensions[name] = value;
				}
				else
				{
					extensions.Add(name, value);
				}
			}
		}

		//
		// Public staff
		//

		/**
		 * Check if this version packet contains the passed in extension
		 *
		 * @param name The name of the extension to check
		 */
		public bool ContainsExtension(string name)
		{
			Assert.NotNull(name);
			return extensions.Contains(name);
		}

		/**
		 * Makes a copy of this packet.
		 *
		 * @return copy of this packet.
		 */
		public override Packet Copy()
		{
			SshFxpVersion p = new SshFxpVersion();
			p.version = this.version;
			IDictionaryEnumerator i = this.extensions.GetEnumerator();
			while (i.MoveNext() == true)
			{
				p.extensions.Add(i.Key, i.Value);
			}
			return p;
		}

		//
		//
		//

		/**
		 * Restores this packet from the specified blob.
		 *
		 * @param data packet in a byte array.
		 * @exception SftpException if failed to restore this packet,
		 * @exception NullPointerException if data == null.
		 */
		public override void Restore(byte[] data)
		{
			Ssh.Util.SshReader reader = new Ssh.Util.SshMemoryReader(data);
			try
			{
				byte type = reader.ReadByte();
				Assert.Equal(type, TYPE, "wrong packet type: " + type);
				this.version = reader.ReadUint32();
				extensions.Clear();
				while (true)
				{
					try
					{
						string name = reader.ReadString();
						byte[] value = reader.ReadStringAsByteArray();
						this[name] = value;
					}
					catch (System.IO.IOException)
					{
						break;
					}
				}
			}
			catch (System.Exception e)
			{
				throw new SftpException(e.Message, e);
			}
		}

		/**
		 * Converts this packet to a byte array.
		 *
		 * @return packet in a byte array.
		 * @exception SftpException if failed to write the packet.
		 */
		public override byte[] ToArray()
		{
			Ssh.Util.SshMemoryWriter writer = new Ssh.Util.SshMemoryWriter();
			try
			{
				writer.WriteByte(type);
				writer.WriteUint32(version);
				lock (this.extensions)
				{
					IDictionaryEnumerator i = this.extensions.GetEnumerator();
					while (i.MoveNext() == true)
					{
						writer.WriteString(i.Key as string);
						writer.WriteString(i.Value as byte[]);
					}
				}
				return writer.ToArray();
			}
			catch (System.Exception e)
			{
				throw new SftpException(e.Message, e);
			}
		}

		/**
		 * Best-effort string representation of this packet.
		 *
		 * @return string representation of this packet in a form suitable for debugging.
		 */
		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			text.Append("SSH_FXP_VERSION");
			text.Append(", version: ").Append(version);
			text.Append(", extensions: ");
			lock (this.extensions)
			{
				IDictionaryEnumerator i = this.extensions.GetEnumerator();
				while (i.MoveNext() == true)
				{
					text.Append(i.Key as string);
					text.Append(":");
					byte[] value = i.Value as byte[];
					foreach (byte b in value)
					{
						text.Append(b).Append(' ');
					}
					text.Append(", ");
				}
			}
			return text.ToString();
		}
	} // SshFxpVersion class
}
