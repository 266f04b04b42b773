namespace Veltario.Licensing
{
	/// <summary>
	/// Creates and checks digital signatures.
	/// </summary>
	public interface ISignatureVerifier
	{
		byte[] Sign(byte[] data);

		bool Verify(byte[] data, byte[] signature);
	}
}
