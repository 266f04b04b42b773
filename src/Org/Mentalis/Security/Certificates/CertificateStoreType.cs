namespace Org.Mentalis.Security.Certificates
{
	/// <summary>
	/// The format of a stored certificate store.
	/// </summary>
	public enum CertificateStoreType
	{
		/// <summary>
		/// A serialized store.
		/// </summary>
		SerializedStore = 1,

		/// <summary>
		/// A PKCS#7 message.
		/// </summary>
		Pkcs7Message = 2
	}
}
