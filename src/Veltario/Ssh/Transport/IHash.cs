namespace Veltario.Ssh.Transport
{
	/// <summary>
	/// The hash function of a key exchange method.
	/// </summary>
	public interface IHash
	{
		/// <summary>Returns the hash of the data.</summary>
		byte[] Compute(byte[] data);
	}
}
