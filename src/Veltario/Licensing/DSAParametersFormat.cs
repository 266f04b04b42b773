/*
 * Turns DSA key parameters into text and back, so keys can be stored as strings. Each field is
 * written as its own serialized object into one stream, and the bytes are then encoded with the
 * Base64 format. Parsing decodes the text and reads the objects back in the same order, casting
 * each to its field type. Because the two sides depend on matching order, any change to one
 * method's field sequence must be made to its partner too.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using Veltario.Util;

namespace Veltario.Licensing
{
    public class DSAParametersFormat
    {
        /// <summary>
        /// Turns the serialized bytes into the final string, and the string back into bytes,
        /// through the Base64Format implementation.
        /// </summary>
        private static readonly IBinaryDataFormat BINARY_FORMAT = new Base64Format();
        /// <summary>
        /// Shared by all four methods; the binder limits what deserialization may produce to Int32
        /// and byte arrays.
        /// </summary>
        private static readonly System.Runtime.Serialization.IFormatter SERIALIZER = new BinaryFormatter { Binder = new KeyPartBinder() };

        /// <summary>
        /// Writes seven objects: Counter first, then G, J, P, Q, Seed and Y. The private value X is
        /// left out.
        /// </summary>
        public string FormatPublicKey(DSAParameters parameters)
        {
            MemoryStream buf = new MemoryStream();
            SERIALIZER.Serialize(buf, parameters.Counter);
            SERIALIZER.Serialize(buf, parameters.G);
            SERIALIZER.Serialize(buf, parameters.J);
            SERIALIZER.Serialize(buf, parameters.P);
            SERIALIZER.Serialize(buf, parameters.Q);
            SERIALIZER.Serialize(buf, parameters.Seed);
            SERIALIZER.Serialize(buf, parameters.Y);

            return BINARY_FORMAT.Format(buf.ToArray());
        }

        /// <summary>
        /// Uses the same layout as FormatPublicKey, with X placed between Seed and Y, so it writes
        /// eight objects.
        /// </summary>
        public string FormatPrivateKey(DSAParameters parameters)
        {
            MemoryStream buf = new MemoryStream();
            SERIALIZER.Serialize(buf, parameters.Counter);
            SERIALIZER.Serialize(buf, parameters.G);
            SERIALIZER.Serialize(buf, parameters.J);
            SERIALIZER.Serialize(buf, parameters.P);
            SERIALIZER.Serialize(buf, parameters.Q);
            SERIALIZER.Serialize(buf, parameters.Seed);
            SERIALIZER.Serialize(buf, parameters.X);
            SERIALIZER.Serialize(buf, parameters.Y);

            return BINARY_FORMAT.Format(buf.ToArray());
        }

        /// <summary>
        /// Reads exactly seven objects and does not check for leftover bytes. Handing it a
        /// private-key string would therefore put X into Y and ignore the real Y.
        /// </summary>
        public DSAParameters ParsePublicKey(string data)
        {
            Assert.NotNull(data);

            MemoryStream buf = new MemoryStream(BINARY_FORMAT.Parse(data));
            DSAParameters parameters = new DSAParameters();
            parameters.Counter = (int)SERIALIZER.Deserialize(buf);
            parameters.G = (byte[])SERIALIZER.Deserialize(buf);
            parameters.J = (byte[])SERIALIZER.Deserialize(buf);
            parameters.P = (byte[])SERIALIZER.Deserialize(buf);
            parameters.Q = (byte[])SERIALIZER.Deserialize(buf);
            parameters.Seed = (byte[])SERIALIZER.Deserialize(buf);
            parameters.Y = (byte[])SERIALIZER.Deserialize(buf);
            return parameters;
        }

        /// <summary>
        /// Expects the eight-object layout written by FormatPrivateKey.
        /// </summary>
        public DSAParameters ParsePrivateKey(string data)
        {
            Assert.NotNull(data);

            MemoryStream buf = new MemoryStream(BINARY_FORMAT.Parse(data));
            DSAParameters parameters = new DSAParameters();
            parameters.Counter = (int)SERIALIZER.Deserialize(buf);
            parameters.G = (byte[])SERIALIZER.Deserialize(buf);
            parameters.J = (byte[])SERIALIZER.Deserialize(buf);
            parameters.P = (byte[])SERIALIZER.Deserialize(buf);
            parameters.Q = (byte[])SERIALIZER.Deserialize(buf);
            parameters.Seed = (byte[])SERIALIZER.Deserialize(buf);
            parameters.X = (byte[])SERIALIZER.Deserialize(buf);
            parameters.Y = (byte[])SERIALIZER.Deserialize(buf);
            return parameters;
        }

        // Only the key part types may be read back; anything else is refused.
        private sealed class KeyPartBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Matches on the full type name only; the assembly name is not checked.
                if (typeName == "System.Int32")
                {
                    return typeof(int);
                }
                if (typeName == "System.Byte[]")
                {
                    return typeof(byte[]);
                }
                throw new SerializationException("Unexpected type in key data: " + typeName);
            }
        }
    }
}
