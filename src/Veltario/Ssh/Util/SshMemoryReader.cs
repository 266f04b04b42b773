/*
 * SshReader over a byte array, wrapped in a MemoryStream.
 */
using System.IO;

namespace Veltario.Ssh.Util
{
  public class SshMemoryReader : SshReader
  {
    public SshMemoryReader(byte[] data)
      : base(new MemoryStream(data), true)
    {
    }
  }
}
