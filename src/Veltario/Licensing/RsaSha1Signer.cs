/*
 * Signs data and checks signatures with an RSA key imported at construction, hashing with SHA-1;
 * signing needs the private parameters, while verifying needs only the public ones.
 */
using System.Security.Cryptography;
using Veltario.Util;

namespace Veltario.Licensing
{
    public class RsaSha1Signer : ISigner
    {
        private readonly RSACryptoServiceProvider rsa;

        private readonly HashAlgorithm hashAlgorithm = new SHA1CryptoServiceProvider();

        public RsaSha1Signer(RSAParameters parameters)
        {
            // This setting is static and process-wide, and it must be set before the provider is
            // created to take effect.
            RSACryptoServiceProvider.UseMachineKeyStore = true;
            rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(parameters);
        }

        public byte[] Sign(byte[] data)
        {
            Preconditions.ThrowIfNullDefault(data);
            return rsa.SignData(data, hashAlgorithm);
        }

        public bool Verify(byte[] data, byte[] signature)
        {
            Preconditions.ThrowIfNullDefault(data);
            Preconditions.ThrowIfNullDefault(signature);
            return rsa.VerifyData(data, hashAlgorithm, signature);
        }
    }
}
