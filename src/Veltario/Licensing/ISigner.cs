namespace Veltario.Licensing
{
	/// <summary>
	/// Creates and checks digital signatures: the contract of ISignatureVerifier, also usable
	/// wherever an ICrypter is asked for.
	/// </summary>
	public interface ISigner : ICrypter, ISignatureVerifier
	{
	}
}
