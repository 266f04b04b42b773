using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// Generic file object.
	/// </summary>
	public class FileInfo
	{
		/// <summary>
		/// Gets or sets the name of the file.
		/// </summary>
		public string Name 
		{
			get
			{
				return name;
			}
			set
			{
				Assert.NotNull(value);
				name = value;
			}
		}

		/// <summary>
		/// Gets or sets the long name for the file.
		/// </summary>
		public string LongName
		{
			get
			{
				return longName;
			}
			set
			{
				Assert.NotNull(value);
				longName = value;
			}
		}

		/// <summary>
		/// Gets or sets the attributes of the file.
		/// </summary>
		public Attrs Attributes
		{
			get
			{
				return attributes.Copy();
			}
			set
			{
				Assert.NotNull(value);
				attributes = value.Copy();
			}
		}


		/// <summary>
		/// Creates an identical copy of this file info object.
		/// </summary>
		public virtual FileInfo Copy()
		{
			FileInfo info = new FileInfo();
			info.name = name;
			info.longName = longName;
			info.attributes = attributes.Copy();
			return info;
		}

		/// <summary>
		/// Restores object attributes from a previously stored object.
		/// </summary>
		public virtual void Restore(SshReader reader)
		{
			Assert.NotNull(reader);
			name = reader.ReadString();
			longName = reader.ReadString();
			attributes.Restore(reader);
		}

		/// <summary>
		/// Stores this object into an output stream.
		/// </summary>
		public virtual void Store(SshWriter writer)
		{
			Assert.NotNull(writer);
			writer.WriteString(name);
			writer.WriteString(longName);
			attributes.Store(writer);
		}
		
		/// <summary>
		/// Returns the string representation of this object.
		/// </summary>
		public override string ToString()
		{
			return Attributes + " " + name;
		}

		//
		// Fields
		//

		/// <summary> The file name.</summary>
		protected string name = string.Empty;

		/// <summary> The long name of the file.</summary>
		protected string longName = string.Empty;

		/// <summary> The attributes of the file.</summary>
		protected Attrs attributes=new Attrs();
	}
}
