using System.IO;

namespace Veltario.Ssh.Util
{
  public class SshMemoryWriter : SshWriter
  {
    public SshMemoryWriter()
      : base((Stream) new MemoryStream(), true)
    {
    }

    public long Length => ((Stream) (MemoryStream) this.outStream).Length;

    public byte[] ToArray() => ((MemoryStream) this.outStream).ToArray();
  }
}
