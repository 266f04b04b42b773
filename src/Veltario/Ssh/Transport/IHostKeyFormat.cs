namespace Veltario.Ssh.Transport
{
	/// <summary>
	/// A host key algorithm (such as ssh-rsa): the key blob format and its signatures.
	/// </summary>
	public interface IHostKeyFormat
	{
		/// <summary>
		/// Verifies the server's signature of the exchange hash; throws
		/// <see cref="TransportException"/> if it does not hold.
		/// </summary>
		/// <param name="signature">the signature blob.</param>
		/// <param name="data">the exchange hash.</param>
		/// <param name="hostKey">the server's host key blob.</param>
		void VerifySignature(byte[] signature, byte[] data, byte[] hostKey);

		/// <summary>
		/// Returns the key blob of a server's key pair.
		/// </summary>
		byte[] FormatKey(object keyPair);

		/// <summary>
		/// Signs data with a server's key pair.
		/// </summary>
		byte[] Sign(byte[] data, object keyPair);
	}
}
