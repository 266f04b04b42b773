namespace Veltario.Licensing
{
	/// <summary>
	/// Parses a signed licence string, as HashedLicenseFormat writes it, and checks its signature
	/// with the signer's key; Parse throws when the signature does not match.
	/// </summary>
	public class LicenseValidator : HashedLicenseFormat
	{
		public LicenseValidator(ISigner signer, TextCodecBase codec) : base(signer, codec)
		{
		}
	}
}
