namespace Veltario.Licensing
{
	/// <summary>
	/// Converts binary data to and from text; the same contract as IBinaryDataFormat, whose
	/// Format and Parse each codec also answers.
	/// </summary>
	public interface TextCodecBase : IBinaryDataFormat
	{
		string Serialize(byte[] data);

		byte[] Deserialize(string data);
	}
}
