/*
 * Turns DSAParameters into text and back. Export writes each field, one after another, with
 * BinaryFormatter into a single stream and encodes the bytes as text with Base64Encoder. Import
 * decodes the text and reads the fields back in exactly the same order, so both sides must list
 * them identically. The private form adds X between Seed and Y. A binder lets deserialization
 * create only int and byte[] values.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Security.Cryptography;
using Veltario.Util;

namespace Veltario.Licensing {
  /// <summary>
  /// Serializer for the <code>DSAParameters</code> class. The serializer is used for generating
  /// the public key string and private key string that are used when generating
  /// and verifying licenses. Ensure that you store the private key information
  /// in a secure place.
  /// </summary>
  public class DsaKeySerializer {
    /// <summary>
    /// Shared text codec whose Serialize turns bytes into a string and whose Deserialize turns that
    /// string back into bytes.
    /// </summary>
    private static readonly TextCodecBase pemCoder = new Base64Encoder ();

    /// <summary>
    /// With this binder, any type other than int or byte[] in key data aborts deserialization.
    /// </summary>
    private static readonly BinaryFormatter formatter = 
      new BinaryFormatter { Binder = new KeyPartBinder () };

    /// <summary>
    /// Serializes the public key.
    /// </summary>
    /// <param name="parameters">Parameters</param>
    /// <returns>Serialized public key</returns>
    public String ExportPublicKey(DSAParameters parameters) {
      MemoryStream ms = new MemoryStream ();
      // Counter is written as a boxed int, and every later field as a byte array.
      formatter.Serialize (ms,parameters.Counter);
      formatter.Serialize (ms,parameters.G);
      formatter.Serialize (ms,parameters.J);
      formatter.Serialize (ms,parameters.P);
      formatter.Serialize (ms,parameters.Q);
      formatter.Serialize (ms,parameters.Seed);
      formatter.Serialize (ms,parameters.Y);
      return pemCoder.Serialize (ms.ToArray ());
    }

    /// <summary>
    /// Serializes the private key.
    /// </summary>
    /// <param name="parameters">Parameters</param>
    /// <returns>Serialized private key</returns>
    public String ExportPrivateKey(DSAParameters parameters) {
      MemoryStream ms = new MemoryStream ();
      formatter.Serialize (ms,parameters.Counter);
      formatter.Serialize (ms,parameters.G);
      formatter.Serialize (ms,parameters.J);
      formatter.Serialize (ms,parameters.P);
      formatter.Serialize (ms,parameters.Q);
      formatter.Serialize (ms,parameters.Seed);
      // X comes before Y here, matching the read order in ImportPrivateKey.
      formatter.Serialize (ms,parameters.X);
      formatter.Serialize (ms,parameters.Y);
      return pemCoder.Serialize (ms.ToArray ());
    }
    
    /// <summary>
    /// Deserializes public key.
    /// </summary>
    /// <param name="key">Serialized public key</param>
    /// <returns>Deserialized key</returns>
    public DSAParameters ImportPublicKey(String key) {
      Preconditions.ThrowIfNullDefault (key);
      // Reads must follow the export order; each cast expects the type written at that position.
      MemoryStream ms = new MemoryStream (pemCoder.Deserialize (key));
      DSAParameters dsaParams = new DSAParameters ();
      dsaParams.Counter = (int) formatter.Deserialize (ms);
      dsaParams.G = (byte[]) formatter.Deserialize(ms);
      dsaParams.J = (byte[]) formatter.Deserialize(ms);
      dsaParams.P = (byte[]) formatter.Deserialize(ms);
      dsaParams.Q = (byte[]) formatter.Deserialize(ms);
      dsaParams.Seed = (byte[]) formatter.Deserialize(ms);
      dsaParams.Y = (byte[]) formatter.Deserialize(ms);
      return dsaParams;
    }

    /// <summary>
    /// Deserializes private key.
    /// </summary>
    /// <param name="key">Serialized private key</param>
    /// <returns>Deserialized key</returns>
    public DSAParameters ImportPrivateKey(String key) {
      Preconditions.ThrowIfNullDefault (key);
      MemoryStream ms = new MemoryStream (pemCoder.Deserialize (key));
      DSAParameters dsaParams = new DSAParameters ();
      dsaParams.Counter = (int) formatter.Deserialize (ms);
      dsaParams.G = (byte[]) formatter.Deserialize(ms);
      dsaParams.J = (byte[]) formatter.Deserialize(ms);
      dsaParams.P = (byte[]) formatter.Deserialize(ms);
      dsaParams.Q = (byte[]) formatter.Deserialize(ms);
      dsaParams.Seed = (byte[]) formatter.Deserialize(ms);
      // A public key string passed here yields Y as X, and then reading Y hits the end of the
      // stream and throws.
      dsaParams.X = (byte[]) formatter.Deserialize(ms);
      dsaParams.Y = (byte[]) formatter.Deserialize(ms);
      return dsaParams;
    }

    /// <summary>
    /// Restricts deserialization to the types that make up a key.
    /// </summary>
    private sealed class KeyPartBinder : SerializationBinder {
      /// <summary>
      /// Only the type name is checked, against "System.Int32" and "System.Byte[]"; the assembly
      /// name is ignored.
      /// </summary>
      public override Type BindToType (String assemblyName, String typeName) {
        if (typeName == typeof (int).FullName)
          return typeof (int);
        if (typeName == typeof (byte[]).FullName)
          return typeof (byte[]);
        throw new SerializationException ("Unexpected type in key data: " + typeName);
      }
    }
  }
}
