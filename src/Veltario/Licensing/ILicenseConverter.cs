namespace Veltario.Licensing
{
	/// <summary>
	/// Converts a License to and from its text form.
	/// </summary>
	public interface ILicenseConverter
	{
		string Serialize(License license);

		License Deserialize(string text);
	}
}
