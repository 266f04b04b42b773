/*
 * Converts byte arrays to and from Base64 text, with Format and Parse as aliases of Serialize and
 * Deserialize.
 */
using System;
using Veltario.Util;

namespace Veltario.Licensing
{
    public class Base64Encoder : TextCodecBase
    {
        public string Serialize(byte[] data)
        {
            Preconditions.ThrowIfNullDefault(data);
            return Convert.ToBase64String(data);
        }

        public byte[] Deserialize(string data)
        {
            Preconditions.ThrowIfNullDefault(data);
            // Malformed Base64 text makes Convert.FromBase64String throw FormatException rather
            // than return partial bytes.
            return Convert.FromBase64String(data);
        }

        public string Format(byte[] data)
        {
            return Serialize(data);
        }

        public byte[] Parse(string data)
        {
            return Deserialize(data);
        }
    }
}
