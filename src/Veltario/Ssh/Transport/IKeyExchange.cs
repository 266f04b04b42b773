namespace Veltario.Ssh.Transport
{
	/// <summary>
	/// A key exchange method: it runs over a transport and yields the shared secret and the
	/// exchange hash.
	/// </summary>
	public interface IKeyExchange
	{
		/// <summary>The method's algorithm name.</summary>
		string Name { get; }

		/// <summary>
		/// Runs the exchange as a client.
		/// </summary>
		/// <param name="transport">the transport the messages go over.</param>
		/// <param name="checkServerKeySignature">whether the server's signature is verified.</param>
		/// <param name="format">the host key format that verifies the signature.</param>
		KeyCreator RunClient(Transport transport, bool checkServerKeySignature, IHostKeyFormat format);

		/// <summary>
		/// Runs the exchange as a server.
		/// </summary>
		KeyCreator RunServer(Transport transport, object keyPair, IHostKeyFormat format);
	}
}
