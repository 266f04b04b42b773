// Stand-in for Infralution.Licensing.EncryptedLicenseProvider (Infralution Licensing System),
// which cannot be had: only the members Ssh.cs and Sftp.cs call. It refuses every licence, so
// the components run in the evaluation their code grants (see EvaluationMonitor).
using System;
using System.ComponentModel;

namespace Infralution.Licensing
{
	/// <summary>
	/// The licence provider named by the components' LicenseProvider attribute. No licence is
	/// ever granted.
	/// </summary>
	public class EncryptedLicenseProvider : LicenseProvider
	{
		/// <summary>
		/// Sets the product's licence parameters (its public key and signatures).
		/// </summary>
		public static void SetParameters(string licenseParameters)
		{
			// Nothing is checked against them: every licence is refused.
		}

		/// <summary>
		/// Refuses the licence: returns null, or throws LicenseException when asked to.
		/// </summary>
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			if (allowExceptions)
				throw new LicenseException(type, instance, "no valid licence for " + type);
			return null;
		}
	}
}
