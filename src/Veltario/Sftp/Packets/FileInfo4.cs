using System;

using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// Version-4 file descriptor.
	/// </summary>
	public class FileInfo4:FileInfo
	{
		/// <summary>
		/// Initializes a new FileInfo4 object.
		/// </summary>
		public FileInfo4(): this(new Attrs4())
		{
		}

		/// <summary>
		/// Initializes a new FileInfo4 object.
		/// </summary>
		/// <param name="prototype">an attributes prototype.</param>
		public FileInfo4(Attrs prototype)
		{
			Assert.NotNull(prototype);
			Attributes = prototype;
		}

		/// <summary>
		/// Creates an identical copy of this file info object.
		/// </summary>
		public override FileInfo Copy()
		{
			FileInfo4 info = new FileInfo4();
			info.name = name;
			info.attributes = attributes.Copy();
			return info;
		}

		/// <summary>
		/// Restores object attributes from a previously stored object.
		/// </summary>
		public override void Restore(SshReader reader)
		{
			Assert.NotNull(reader);
			name = reader.ReadString();
			attributes.Restore(reader);
		}

		/// <summary>
		/// Stores this object into an output stream.
		/// </summary>
		public override void Store(SshWriter writer)
		{
			Assert.NotNull(writer);
			writer.WriteString(name);
			attributes.Store(writer);
		}
	}
}
