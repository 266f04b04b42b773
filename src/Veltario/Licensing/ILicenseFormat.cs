/*
 * Converts a License to its string form and parses it back.
 */
namespace Veltario.Licensing
{
    public interface ILicenseFormat
    {
        string Format(License license);

        License Parse(string licenseData);
    }
}
