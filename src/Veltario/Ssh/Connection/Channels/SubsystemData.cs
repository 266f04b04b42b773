/*
 * Holds the name of a subsystem and converts it to and from its SSH wire form, a single
 * length-prefixed string.
 */
using System;
using System.IO;
using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Connection.Channels {
public class SubsystemData {
  // construction
  public static SubsystemData RestoreFrom(byte[] data) {
    SshMemoryReader reader = new SshMemoryReader(data);

    String name = reader.ReadString();

    return new SubsystemData(name);
  }

  // methods
  public SubsystemData(String name) {
    Assert.NotNull(name);

    _name = name;
  }

  public String Type {
    get { return "subsystem"; }
  }

  public String Name {
    get { return _name; }
  }

  public byte[] ToArray() {
    SshMemoryWriter writer = new SshMemoryWriter();

    try {
      writer.WriteString(_name);

      return writer.ToArray();
    }
    catch (IOException) {
      // A write failure yields an empty array instead of an exception.
      return new byte[0];
    }
  }

  // members
  private readonly String _name;
}
}
