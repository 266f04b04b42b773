/*
 * SshWriter into a MemoryStream, whose contents ToArray returns as a new array.
 */
using System.IO;

namespace Veltario.Ssh.Util
{
  public class SshMemoryWriter : SshWriter
  {
    public SshMemoryWriter()
      : base(new MemoryStream(), true)
    {
    }

    public long Length => this.outStream.Length;

    public byte[] ToArray() => ((MemoryStream) this.outStream).ToArray();
  }
}
