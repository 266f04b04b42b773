/*
 * Provides a growable byte array with appending, slicing, byte-sequence search and string
 * conversion, plus a tokenizer that splits such a buffer into smaller buffers. ByteBuffer keeps
 * its bytes in an array that may be larger than its content and reallocates when an append would
 * overflow it. ByteBufferTokenizer takes a snapshot of the buffer's bytes when it is built and
 * moves a cursor through them. It splits either at any single delimiter byte or at the whole
 * delimiter sequence, which it searches for through the buffer's IndexOf. Most members lock on the
 * instance.
 */
using System;

namespace Veltario.Email {

  [Serializable]
  public class ByteBuffer {

    /// <summary>
    /// Storage array; only the first len bytes are content, and the rest is spare capacity.
    /// </summary>
    private byte[] _buf;

    public ByteBuffer() : this(DefaultAlloc) {
    }

    static int DefaultAlloc = 8096;
    int alloc = DefaultAlloc;
    /// <summary>
    /// Count of valid bytes, which is also the index where the next appended byte is written.
    /// </summary>
    int len = 0;

    public ByteBuffer(int alloc) {
      this.alloc = alloc;
      this._buf = new byte[alloc];
    }

    /// <summary>
    /// Uses the given array itself as storage with no spare room, so writes to that array show
    /// through, and the first append reallocates.
    /// </summary>
    public ByteBuffer(byte[] buffer) {
      _buf = buffer;
      len += buffer.Length;
    }

    public void Append(ByteBuffer buf) {
      lock(this) {
        byte[] other = buf.ToByteArray();
        this.Append(other);
      }
    }

    /// <summary>
    /// Ensures capacity before copying, so the loop can write at this.len without bounds checks; a
    /// null array appends nothing.
    /// </summary>
    public void Append(byte[] buf, int offset, int len) {
      lock(this) {
        if (buf != null) {
          CheckCapacity(this.len+len);
          for(int i = 0; i < len; i++)
            _buf[this.len++] = buf[offset+i];
        }
      }
    }

    public void Append(byte[] buf) {
      lock(this) {
        if (buf != null)
          this.Append(buf, 0, buf.Length);
      }
    }

    public void Append(byte b) {
      lock(this) {
        byte[] buf = new byte[1];
        buf[0] = b;
        this.Append(buf, 0, buf.Length);
      }
    }

    /// <summary>
    /// A null encoding name means Encoding.Default; a null string appends nothing.
    /// </summary>
    public void Append(string data, string encoding) {
      lock(this) {
        byte[] b = null;
        if (data != null) {
          if (encoding != null)
            b = System.Text.Encoding.GetEncoding(encoding).GetBytes(data);
          else
            b = System.Text.Encoding.Default.GetBytes(data);

          this.Append(b);
        }
      }
    }

    /// <summary>
    /// Each cast keeps only the low 8 bits, so 'A' (0x41) becomes 0x41 and U+0141 also becomes
    /// 0x41.
    /// </summary>
    public void Append(char[] data) {
      lock(this) {
        for(int i = 0; i < data.Length; i++)
          this.Append((byte)data[i]);
      }
    }

    public void Append(char c) {
      lock(this) {
        this.Append((byte)c);
      }
    }

    void CheckCapacity(int cap) {
      lock(this) {
        if (cap > this._buf.Length) {
          // Grows to 110% of the needed size, truncated; for example, a need of 8097 bytes gives
          // an array of 8906.
          byte[] temp = new byte[(int)(cap*1.1)];
          Array.Copy(_buf, 0, temp, 0, len);
          _buf = temp;
        }
      }
    }

    public byte[] ToByteArray() {
      lock(this) {
        byte[] chunk = new byte[len];
        Array.Copy(_buf, 0, chunk, 0, len);
        return chunk;
      }
    }

    /// <summary>
    /// Declared with new rather than override, so a call through an object reference reaches
    /// object.ToString instead of this method.
    /// </summary>
    public new string ToString() {
      lock(this) {
        return System.Text.Encoding.Default.GetString(_buf, 0, len);
      }
    }

    /// <summary>
    /// An encoding name that GetEncoding rejects falls back to Encoding.Default rather than
    /// throwing.
    /// </summary>
    public string ToString(string encoding) {
      lock(this) {
        try {
          return System.Text.Encoding.GetEncoding(encoding).GetString(_buf, 0, len);
        }
        catch (Exception) { }

        return System.Text.Encoding.Default.GetString(_buf, 0, len);
      }
    }

    public int Length() {
      return len;
    }

    /// <summary>
    /// Copies the half-open range [start, end) into a new buffer; if the range is invalid, for
    /// example end before start, the exception is swallowed and an empty buffer is returned.
    /// </summary>
    public ByteBuffer GetBuffer(int start, int end) {
      lock(this) {
        int length = end - start;

        try {
          byte[] temp = new byte[length];
          Array.Copy(this._buf, start, temp, 0, length);
          return new ByteBuffer(temp);
        }
        catch(Exception) { }

        return new ByteBuffer();
      }
    }

    public ByteBuffer GetBuffer(int start) {
      lock(this) {
        return this.GetBuffer(start, len);
      }
    }

    public int IndexOf(byte data, int begin) {
      lock(this) {
        byte[] bytes = new byte[1];
        bytes[0] = data;
        return this.IndexOf(bytes, begin);
      }
    }

    public int IndexOf(byte data) {
      lock(this) {
        return this.IndexOf(data, 0);
      }
    }

    /// <summary>
    /// Returns the index of the first full occurrence of data at or after begin, or -1, by tracking
    /// how many pattern bytes (pos) have matched so far.
    /// </summary>
    public int IndexOf(byte[] data, int begin) {
      lock(this) {
        int match = -1;
        for(int i=begin, pos=0; i < len; i++) {
          byte c = this._buf[i];

          // A partial match that fails starts again one byte after where it began.
          if (data[pos] != c && pos != 0) {
            i -= pos;
            pos = 0;
            continue;
          }

          if (data[pos] == c) {
            if ((++pos) == data.Length) {
              // For buffer "aab" and pattern "ab", the match completes at i = 2, so the start is 2
              // - 2 + 1 = 1.
              match = i - data.Length + 1;
              break;
            }
          }
        }

        return match;
      }
    }

    public int IndexOf(byte[] data) {
      lock(this) {
        return this.IndexOf(data, 0);
      }
    }

    public int IndexOf(string str, string encoding, int begin) {
      lock(this) {
        byte[] s = null;

        try {
          s = System.Text.Encoding.GetEncoding(encoding).GetBytes(str);
        }
        catch (Exception) {
          s = System.Text.Encoding.Default.GetBytes(str);
        }

        return IndexOf(s, begin);
      }
    }

    /// <summary>
    /// With matchAll the whole sequence must occur; otherwise any single byte of data occurring
    /// anywhere is enough.
    /// </summary>
    public bool Contains(byte[] data, bool matchAll) {
      lock(this) {
        bool match = false;

        if (matchAll) {
          match = (this.IndexOf(data) != -1);
        }
        else {
          for(int i = 0; i < data.Length; i++) {
            if (this.IndexOf(data[i]) != -1) {
              match = true;
              break;
            }
          }
        }

        return match;
      }
    }

    public bool Contains(byte[] data) {
      lock(this) {
        return this.Contains(data, false);
      }
    }

    public int IndexOf(string str, string encoding) {
      lock(this) {
        return this.IndexOf(str, encoding, 0);
      }
    }

    /// <summary>
    /// These compare by decoding the entire buffer with the given encoding each time.
    /// </summary>
    public bool StartsWith(string str, string encoding) {
      lock(this) {
        String s = this.ToString(encoding);
        return s.StartsWith(str);
      }
    }

    public bool EndsWith(string str, string encoding) {
      lock(this) {
        String s = this.ToString(encoding);
        return s.EndsWith(str);
      }
    }

    public bool Equals(string str, string encoding) {
      lock(this) {
        String s = this.ToString(encoding);
        return s.Equals(str);
      }
    }

    /// <summary>
    /// Equal only to another ByteBuffer with the same length and identical content bytes; spare
    /// capacity is ignored.
    /// </summary>
    public override bool Equals(object obj) {
      lock(this) {
        if (obj is ByteBuffer) {
          byte[] b = ((ByteBuffer)obj).ToByteArray();

          byte[] a = this.ToByteArray();

          if (b.Length != a.Length)
            return false;

          bool result = true;

          for(int i = 0; i < b.Length; i++) {
            byte x = b[i];
            byte y = a[i];

            if (x != y) {
              result = false;
              break;
            }
          }

          return result;
        }

        return false;
      }
    }
  }

  [Serializable]
  public class ByteBufferTokenizer {

    private ByteBuffer _buffer = null;
    /// <summary>
    /// Snapshot taken at construction; the cursor and the end-of-input checks use its length, while
    /// whole-sequence matching searches _buffer.
    /// </summary>
    private byte[] _bytes = null;
    private int _cursor = 0;
    /// <summary>
    /// Default delimiters are whitespace bytes, each treated on its own unless MatchAll is set.
    /// </summary>
    private byte[] _delim = { SPACE, VTAB, LF, CR, FF };
    private bool _matchAll = false;
    private bool _skip = true;

    public ByteBufferTokenizer(ByteBuffer buffer) {
      _buffer = buffer;
      _bytes = buffer.ToByteArray();
    }

    public ByteBufferTokenizer(ByteBuffer buffer, byte[] delimiter) : this(buffer) {
      _delim = delimiter;
    }

    public ByteBufferTokenizer(ByteBuffer buffer, byte[] delimiter, bool matchAll) : this(buffer, delimiter) {
      this.MatchAll = matchAll;
    }

    public ByteBufferTokenizer(ByteBuffer buffer, byte[] delimiter, bool matchAll, bool skip) : this(buffer, delimiter, matchAll) {
      _skip = skip;
    }

    public int GetPosition() {
      lock(this) {
        return _cursor;
      }
    }

    public int GetLength() {
      lock(this) {
        return _bytes.Length;
      }
    }

    public bool HasMoreElements() {
      lock(this) {
        return (_cursor < _bytes.Length);
      }
    }

    public object NextElement() {
      lock(this) {
        return Tokenize(true);
      }
    }

    /// <summary>
    /// Produces the next token starting at _cursor; with update false the MatchAll path leaves the
    /// cursor in place when a delimiter is found.
    /// </summary>
    ByteBuffer Tokenize(bool update) {
      lock(this) {
        ByteBuffer token = new ByteBuffer();

        if (MatchAll) {
          int eos = _buffer.IndexOf(_delim, _cursor);

          if (eos != -1) {
            token = _buffer.GetBuffer(_cursor, eos);

            if (update)
              _cursor = eos + _delim.Length;
          }
          else {
            token = _buffer.GetBuffer(_cursor);
            _cursor = _bytes.Length;
          }
        }
        else {
          for(int i = _cursor; i < _bytes.Length; i++) {
            byte c = _bytes[i];

            // The cursor also advances over the delimiter byte that ends the token, so the next
            // call starts after it.
            if (update)
              _cursor++;

            if (IsEOS(c))
              break;

            token.Append(c);
          }
        }

        // Two adjacent delimiters give an empty token; with skipping on, it recurses, so for "a
        // b" the second call returns "b", not an empty buffer.
        if (token.Length() == 0) {
          if (!_skip)
            return token;

          if (_cursor >= _bytes.Length)
            return token;

          return Tokenize(update);
        }

        return token;
      }
    }

    bool IsEOS(byte b) {
      lock(this) {
        bool result = false;

        for(int i = 0; i < _delim.Length; i++) {
          byte eos = _delim[i];

          if (eos == b) {
            result = true;
            break;
          }
        }

        return result;
      }
    }

    static byte SPACE = 0x20;
    static byte VTAB = 0x0B;
    static byte LF = 0x0A;
    static byte CR = 0x0D;
    static byte FF = 0x0C;

    public ByteBuffer NextToken() {
      lock(this) {
        return Tokenize(true);
      }
    }

    public int CountTokens() {
      lock(this) {
        int count = 0;

        // Counting consumes tokens, so the cursor is saved here and restored afterwards, leaving
        // the tokenizer's position unchanged.
        int position = _cursor;

        while (HasMoreElements()) {
          ByteBuffer token = null;

          token = Tokenize(true);

          byte[] a = token.ToByteArray();

          // An empty token ends the count only when empty tokens are skipped.
          if (a.Length == 0 && _skip)
            break;

          count++;
        }

        _cursor = position;
        return count;
      }
    }


    /// <summary>
    /// Set only through the constructor; it selects whole-sequence splitting in Tokenize.
    /// </summary>
    bool MatchAll {
      get {return this._matchAll;}
      set {this._matchAll = value;}
    }
  }
}
