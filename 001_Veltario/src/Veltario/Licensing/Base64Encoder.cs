using System;
using Veltario.Util;

namespace Veltario.Licensing
{
    public class Base64Encoder : TextCodecBase
    {
        public string EncodeBase64(byte[] data)
        {
            Preconditions.ThrowIfNullDefault(data);
            return Convert.ToBase64String(data);
        }

        public byte[] DecodeBase64(string data)
        {
            Preconditions.ThrowIfNullDefault(data);
            return Convert.FromBase64String(data);
        }
    }
}
