namespace Veltario.Licensing
{
	/// <summary>
	/// Converts binary data to and from text.
	/// </summary>
	public interface TextCodecBase
	{
		string Serialize(byte[] data);

		byte[] Deserialize(string data);
	}
}
