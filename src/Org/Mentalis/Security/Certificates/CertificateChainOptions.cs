namespace Org.Mentalis.Security.Certificates
{
	/// <summary>
	/// The way <see cref="CertificateChain"/> chain checks revocation. 
	/// </summary>
	public enum CertificateChainOptions
	{
		/// <summary>
		/// Checks the revocation of all certificates in the <see cref="Certificate"/> 
		/// chain by using a cached Certificate Revocation List (CRL), if available. 
		/// If a valid, cached CRL is not available, the revocation provider, 
		/// updated by using the highest quality URL, is used to check revocation.
		/// </summary>
		Default = 0,

		/// <summary>
		/// Checks the revocation of the end <see cref="Certificate"/> only by using 
		/// a cached Certificate Revocation List (CRL), if available. If a cached CRL is 
		/// not available, the revocation provider, updated by using the highest quality URL, 
		/// is used to check the revocation of the end certificate.
		/// </summary>
		RevocationCheckEndCert = 268435456,
   
		/// <summary>
		/// Checks the revocation of all certificates in the <see cref="Certificate"/> chain, 
		/// including the root. A cached Certificate Revocation List (CRL), if available, 
		/// is used for each check. If a cached CRL is not available, the CRL provider, 
		/// updated by using the highest quality URL, is used to check revocation.
		/// </summary>
		RevocationCheckChain = 536870912,

   		/// <summary>
		/// Checks the revocation of all certificates in the <see cref="Certificate"/> 
		/// chain, excluding the root. A cached Certificate Revocation List (CRL), if 
		/// available, is used for each check. If a cached CRL is not available, 
		/// the revocation provider, updated by using the highest quality URL, is used to 
		/// check revocation.
		/// </summary>
		RevocationCheckChainExcludeRoot = 1073741824,

		/// <summary>
		/// Caches the end <see cref="Certificate"/> of the chain.
		/// </summary>
		RevocationCacheEndCert = 1,

		/// <summary>
		/// Checks the specified <see cref="Certificate"/> chain by using only cached CRL's, 
		/// and revocation checks every certificate within the chain. Successful only 
		/// if a valid CRL is available locally for each certificate in the chain.
		/// </summary>
		RevocationCheckCacheOnly = -2147483648,

		/// <summary>
		/// Only cached URLs are used when building the <see cref="Certificate"/> chain.
		/// No information is retrieved from the network.
		/// </summary>
		CacheOnlyUrlRetrieval = 4,

		/// <summary>
		/// Disables the quality filtering of chains in the first pass.
		/// </summary>
		DisablePass1QualityFiltering = 64,

		/// <summary>
		/// Returns low quality chains.
		/// </summary>
		ReturnLowerQualityContexts = 128,

		/// <summary>
		/// Disables the automatic update of the root certificates.
		/// </summary>
		DisableAuthRootAutoUpdate = 256,
	}
}
