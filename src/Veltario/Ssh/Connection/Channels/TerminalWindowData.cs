/*
 * Carries a terminal size change, as width and height in characters and then in pixels. It
 * converts this to and from four uint32 values in that order, and Type returns the fixed request
 * name window-change.
 */
using System;
using System.IO;
using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Connection.Channels {
public class TerminalWindowData {
  // construction
  public static TerminalWindowData RestoreFrom(byte[] data) {
    // Reads the values in the order ToArray writes them. There is no try block here, so any reader
    // exception reaches the caller.
    SshMemoryReader reader = new SshMemoryReader(data);

    long charWidth  = reader.ReadUint32();
    long charHeight = reader.ReadUint32();
    long pixelWidth = reader.ReadUint32();
    long pixelHeight= reader.ReadUint32();

    return new TerminalWindowData(charWidth, charHeight, pixelWidth, pixelHeight);
  }

  // methods
  public TerminalWindowData(long charWidth, long charHeight, long pixelWidth, long pixelHeight) {
    _charWidth   = charWidth;
    _charHeight  = charHeight;
    _pixelWidth  = pixelWidth;
    _pixelHeight = pixelHeight;
  }

  public String Type {
    get { return "window-change"; }
  }

  public long CharWidth {
    get { return _charWidth; }
  }

  public long Charheight {
    get { return _charHeight; }
  }

  public long PixelWidth {
    get { return _pixelWidth; }
  }

  public long PixelHeight {
    get { return _pixelHeight; }
  }

  public byte[] ToArray() {
    SshMemoryWriter writer = new SshMemoryWriter();

    try {
      writer.WriteUint32(_charWidth);
      writer.WriteUint32(_charHeight);
      writer.WriteUint32(_pixelWidth);
      writer.WriteUint32(_pixelHeight);

      return writer.ToArray();
    }
    catch (IOException) {
      // A write failure yields an empty array instead of an exception.
      return new byte[0];
    }
  }

  private readonly long _charWidth;
  private readonly long _charHeight;
  private readonly long _pixelWidth;
  private readonly long _pixelHeight;
}
}
