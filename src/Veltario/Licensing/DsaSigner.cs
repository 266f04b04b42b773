/*
 * Wraps a DSACryptoServiceProvider that is loaded with the given key parameters, to sign byte
 * buffers and check signatures on them. Signing needs the private value X in the parameters;
 * verifying needs only the public values.
 */
using System.Security.Cryptography;
using Veltario.Util;

namespace Veltario.Licensing {
  /// <summary>
  /// DSA signer. Use this signer with the DSA 
  /// public and private keys to generate and verify the license
  /// key.
  /// </summary>
  public class DsaSigner : ISigner {
    private readonly DSACryptoServiceProvider provider;

    /// <summary>
    /// Creates <code>DsaSigner</code> and imports the
    /// specified parameters.
    /// </summary>
    /// <param name="parameters"><code>DSAParameters</code> containing 
    /// public and/or private keys</param>
    public DsaSigner(DSAParameters parameters) {
      provider = new DSACryptoServiceProvider();
      // ImportParameters throws CryptographicException when the parameters do not form a valid
      // key.
      provider.ImportParameters(parameters);
    }

    /// <summary>
    /// Signs the specified buffer.
    /// </summary>
    /// <param name="buffer">The buffer to sign</param>
    /// <returns>Signature</returns>
    public byte[] Sign(byte[] buffer) {
      Preconditions.ThrowIfNullDefault(buffer);
      // SignData on this provider hashes the buffer with SHA-1 and signs the hash.
      return provider.SignData(buffer);
    }

    /// <summary>
    /// Verifies that the signature was created for the specific buffer.
    /// </summary>
    /// <param name="buffer">Contents</param>
    /// <param name="signature">Signature</param>
    /// <returns>True if the signature checks out, false otherwise</returns>
    public bool Verify(byte[] buffer, byte[] signature) {
      Preconditions.ThrowIfNullDefault(buffer);
      Preconditions.ThrowIfNullDefault(signature);
      // Returns false, not an exception, when the signature does not match the buffer.
      return provider.VerifyData(buffer, signature);
    }
  }
}
