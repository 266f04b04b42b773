using System;

namespace Org.Mentalis.Security.Certificates
{
	/// <summary>
	/// The uses that a key may be put to.
	/// </summary>
	[Flags]
	public enum KeyUsage
	{
		/// <summary>
		/// The key can encipher data.
		/// </summary>
		DataEncipherment = 16,

		/// <summary>
		/// The key can create digital signatures.
		/// </summary>
		DigitalSignature = 128,

		/// <summary>
		/// The key can be used for key agreement.
		/// </summary>
		KeyAgreement = 8,

		/// <summary>
		/// The key can sign certificates.
		/// </summary>
		KeyCertSign = 4,

		/// <summary>
		/// The key can encipher other keys.
		/// </summary>
		KeyEncipherment = 32,

		/// <summary>
		/// The key can be used for non-repudiation.
		/// </summary>
		NonRepudiation = 64,

		/// <summary>
		/// The key can sign certificate revocation lists.
		/// </summary>
		CrlSign = 2
	}
}
