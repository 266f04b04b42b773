namespace Veltario.Ssh.Transport
{
	/// <summary>
	/// A message authentication code keyed for one direction of a transport.
	/// </summary>
	public interface IMac
	{
		/// <summary>The length of the code in bytes.</summary>
		int Length { get; }

		/// <summary>Returns the code of the data (the sequence number and the packet).</summary>
		byte[] Compute(byte[] data);
	}
}
