using System;
using System.Collections;

using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// Name packet object
	/// </summary>
	public class SshFxpName : Packet
	{
		/// <summary>Packet type</summary>
		public const byte TYPE = 104;

		/// <summary>
		/// File prototype
		/// </summary>
		protected FileInfo prototype = null;

		/// <summary>Files that are sent in this packet</summary>
		protected IList files = new ArrayList();

		//
		// constructors
		//
		/// <summary>
		/// Creates a <code>SshFxpName</code> object
		/// </summary>
		/// <param name="prototype">file prototype to set</param>
		/// <exception cref="AssertionException">
		/// if the argument is null
		/// </exception>
		public SshFxpName(FileInfo prototype) : base(TYPE)
		{
			Assert.NotNull(prototype);
			this.prototype = prototype;
		}
		// -----------------------------------------------------------------
		// public interface
		//		
		/// <summary>
		/// Gets a file at the specified index
		/// </summary>
		public FileInfo this[int index]
		{
			get { return files[index] as FileInfo; }
		}

		/// <summary>
		/// Gets a number of files in this packet
		/// </summary>
		public int FileCount
		{
			get { return files.Count; }
		}

		/// <summary>
		/// Adds a file to this <code>SshFxpName</code> packet
		/// </summary>
		/// <param name="file"><code>FileInfo</code> object to add</param>
		/// <exception cref="AssertionException">if the argument is null</exception>
		public void AddFile(FileInfo file)
		{
			Assert.NotNull(file);
			files.Add(file);
		}
		// -----------------------------------------------------------------
		// Packet interface
		//
		/// <see cref="Packet.Copy"/>
		public override Packet Copy()
		{
			SshFxpName packet = new SshFxpName(prototype);
			foreach (object file in files) packet.files.Add(file);
			return packet;
		}

		/// <see cref="Packet.Restore(byte[])"/>
		/// <exception cref="SftpException">an SFTP protocol error</exception>
		public override void Restore(byte[] data)
		{
			SshReader buffer = new SshMemoryReader(data);
			try
			{
				byte type = buffer.ReadByte();
				Assert.Equal(type,TYPE,("wrong packet type: " + type));
				this.id = buffer.ReadUint32();
				long count = buffer.ReadUint32();
				files.Clear();
				for (int i = 0; i < count; i++)
				{
					FileInfo file = prototype.Copy();
					file.Restore(buffer);
					files.Add(file);
				}
			}
			catch (Exception e)
			{
				throw new SftpException(e.Message, e);
			}
		}

		/// <see cref="Packet.ToArray()"/>
		/// <exception cref="SftpException">an SFTP protocol error</exception>
		public override byte[] ToArray()
		{
			SshMemoryWriter buffer = new SshMemoryWriter();
			try
			{
				buffer.WriteByte(this.type);
				buffer.WriteUint32(this.id);
				buffer.WriteUint32(this.files.Count);
				foreach (object file in files) (file as FileInfo).Store(buffer);
				return buffer.ToArray();
			}
			catch (Exception e)
			{
				throw new SftpException(e.Message, e);
			}
		}

		/// <see cref="Packet.ToString()"/>
		public override string ToString()
		{
			System.Text.StringBuilder buf = new System.Text.StringBuilder();
			buf.Append("SSH_FXP_NAME");			
			buf.Append(", files: \n");
			foreach (object file in files) buf.Append(file).Append("\n");
			return buf.ToString();
		}
	}
}
