/*
 * Interop structures that mirror native Windows CryptoAPI types field for field, so that
 * certificate contexts, certificate info, names, extensions, chain and policy parameters, and key
 * blobs can be read from or passed to native memory. The trailing comments give the native field
 * names. Each nested native blob is flattened into a size field followed by a pointer. Pointers
 * stay as IntPtr and are followed one step at a time, for example from a certificate context to
 * its info, then from a name to its RDNs and on to each attribute.
 */
using System;
using System.Runtime.InteropServices;
using SuppressUnmanagedCodeSecurityAttribute = System.Security.SuppressUnmanagedCodeSecurityAttribute;
using Org.Mentalis.Security.Cryptography;

namespace Org.Mentalis.Security
{
	/// <summary>
	/// Has the same field layout as CertificateExtension. It has no StructLayout attribute, but it
	/// is still laid out sequentially because C# structs are sequential by default.
	/// </summary>
	internal struct CERT_EXTENSION
	{ 
	    public IntPtr ObjectId;           // pszObjId
		public int IsCritical;                    // fCritical
		/// <summary>
		/// ValueSize counts the bytes at ValueData, which hold the extension's encoded value.
		/// </summary>
		public int ValueSize;                    // Value.cbData
		public IntPtr ValueData;           // Value.pbData
	}

	/// <summary>
	/// The Unicode charset and LPWStr make both strings marshal as null-terminated wide strings,
	/// which matches the wide form of the native structure.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	internal struct CRYPT_KEY_PROV_INFO
	{ 
		[MarshalAs(UnmanagedType.LPWStr)]
		public string ContainerName;				// pwszContainerName;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string ProviderName;				// pwszProvName;
		public int ProviderType;					// dwProvType;
		public int Flags;					// dwFlags;
		public int ParameterCount;					// cProvParam;
		public IntPtr Parameters;	//rgProvParam;
		public int KeySpec;           // dwKeySpec;
	}

	/// <summary>
	/// Mirrors a native certificate context. EncodedData holds EncodedSize bytes of the encoded
	/// certificate, and CertificateInfoPointer leads to a CertificateInfo.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
    internal struct CertificateContext
	{ 
		public int EncodingType;        // dwCertEncodingType;
		public IntPtr EncodedData;   // pbCertEncoded;
		public int EncodedSize;          // cbCertEncoded;
		public IntPtr CertificateInfoPointer;  // pCertInfo;
		public IntPtr CertStore;  // hCertStore;
	}

	[StructLayout(LayoutKind.Sequential)]
    internal struct CertificateExtension
	{ 
		public IntPtr ObjectId;             // pszObjId
		public int IsCritical;                    // fCritical
		public int ValueSize;                    // Value.cbData
		public IntPtr ValueData;           // Value.pbData
	}
	/// <summary>
	/// Each native data blob or bit blob is flattened into consecutive size and pointer fields, and
	/// bit blobs add an unused-bits count. The field order must stay exactly as declared, or the
	/// marshaled layout stops matching native memory.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
    internal struct CertificateInfo
    {
        public int Version;                                                // dwVersion;
        public int SerialNumberSize;// SerialNumber.cbData;
        public IntPtr SerialNumberData;// SerialNumber.pbData;
        public IntPtr SignatureAlgorithmId;// SignatureAlgorithm.pszObjId;
        public int SignatureParametersSize;        // SignatureAlgorithm.Parameters.cbData;
        public IntPtr SignatureParametersData;// SignatureAlgorithm.Parameters.pbData;
        public int IssuerSize;                       // Issuer.cbData;
        public IntPtr IssuerData;                   // Issuer.pbData;
        /// <summary>
        /// NotBefore and NotAfter each hold a native 64-bit FILETIME as a single long.
        /// </summary>
        public long NotBefore;                      // NotBefore;
        public long NotAfter;                      // NotAfter;
        public int SubjectSize;                       // Subject.cbData;
        public IntPtr SubjectData;                   // Subject.pbData;
        public IntPtr PublicKeyAlgorithmId;                 // SubjectPublicKeyInfo.Algorithm.pszObjId;
        public int PublicKeyParametersSize;// SubjectPublicKeyInfo.Algorithm.Parameters.cbData;
        public IntPtr PublicKeyParametersData;// SubjectPublicKeyInfo.Algorithm.Parameters.pbData;
        public int PublicKeySize;// SubjectPublicKeyInfo.PublicKey.cbData;
        public IntPtr PublicKeyData;// SubjectPublicKeyInfo.PublicKey.pbData;
        public int PublicKeyUnusedBits;// SubjectPublicKeyInfo.PublicKey.cUnusedBits;
        public int IssuerUniqueIdSize;                        // IssuerUniqueId.cbData;
        public IntPtr IssuerUniqueIdData;                        // IssuerUniqueId.pbData;
        public int IssuerUniqueIdUnusedBits;                  // IssuerUniqueId.cUnusedBits;
        public int SubjectUniqueIdSize;                       // SubjectUniqueId.cbData;
        public IntPtr SubjectUniqueIdData;                      // SubjectUniqueId.pbData;
        public int SubjectUniqueIdUnusedBits;                 // SubjectUniqueId.cUnusedBits;
        public int ExtensionCount;                        // cExtension;
        public IntPtr ExtensionData;               // rgExtension;
    }

	/// <summary>
	/// A decoded name has RdnCount RelativeDistinguishedName entries at NameData. Each of those
	/// holds AttributeCount RdnAttribute entries at Attributes, so reading a name is a two-level
	/// walk from name to attributes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
    internal struct CertificateNameInfo
    {
        public int RdnCount;                        // cRDN;
        public IntPtr NameData;                   // rgRDN;
    }

	[StructLayout(LayoutKind.Sequential)]
    internal struct CertificateNameValue
    { 
        public int ValueType;                        // dwValueType;
        public int ValueSize;                        // Value.cbData;
        public IntPtr ValueData;                   // Value.pbData;
    }

	/// <summary>
	/// StructSize is the native cbSize field, which must hold this structure's marshaled size.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
    internal struct ChainParameters
    {
        public int StructSize;                               // cbSize
        public int UsageType;  // KeyUsage.dwType
        public int UsageCount;// KeyUsage.cUsageIdentifier
        public IntPtr UsageIdentifiers;// KeyUsage.rgpszUsageIdentifier
    }

	[StructLayout(LayoutKind.Sequential)]
    internal struct ChainPolicyParameters
    {
        public int StructSize;      // cbSize
        public int Flags;      // dwFlags;
        public IntPtr ExtraPolicyParameters; // pvExtraPolicyPara;
    }

	/// <summary>
	/// Error is zero when the checked policy passes. Otherwise, ChainIndex and ElementIndex locate
	/// the failing chain and element.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
    internal struct ChainPolicyStatus
    {
        public int StructSize;                            // cbSize
        public int Error;                       // dwError
        public int ChainIndex;                      // lChainIndex
	    public int ElementIndex;									// lElementIndex
        public IntPtr ExtraStatus;                  // pvExtraPolicyStatus
    }

	[StructLayout(LayoutKind.Sequential)]
    internal struct DataBlob
    {
        public int DataSize;
        public IntPtr DataPointer;
    }

	[StructLayout(LayoutKind.Sequential)]
    internal struct RelativeDistinguishedName
    {
        public int AttributeCount;                        // cRDNAttr;
        public IntPtr Attributes;           // rgRDNAttr;
    }

	[StructLayout(LayoutKind.Sequential)]
    internal struct RdnAttribute
    { 
        public IntPtr ObjectId;                        // pszObjId
        public int ValueType;                        // dwValueType
        public int ValueSize;                        // Value.cbData
        public IntPtr ValueData;                   // Value.pbData
    }

	/// <summary>
	/// ServerName points to a wide, null-terminated host name, which must stay allocated for as
	/// long as native code reads the structure.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct SslPolicyParameters
	{
		public int StructSize;                               // cbSize
		public int AuthType;                        // dwAuthType
		public int Checks;                         // fdwChecks
		public IntPtr ServerName;                     // pwszServerName
	}

	[StructLayout(LayoutKind.Sequential)]
    internal struct TrustListUsage
    {
	    public int EntryCount;                  // cUsageIdentifier
        public IntPtr Entries;                    // rgpszUsageIdentifier
    }

	/// <summary>
	/// Mirrors the extended algorithm record that a provider enumerates. Name and LongName are
	/// inline fixed-size character arrays, not pointers.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
    internal struct PROV_ENUMALGS_EX 
    { 
        public int AlgorithmId;     // aiAlgid;
        public int DefaultLength;      // dwDefaultLen;
        public int MinLength;  // dwMinLen;
        public int MaxLength;  // dwMaxLen;
        public int ProtocolFlags;// dwProtocols;
        public int NameLength;     // dwNameLen;
        /// <summary>
        /// With the default Ansi charset this is a 20-byte inline buffer, so a marshaled name keeps
        /// at most 19 characters plus its terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=20)]
	    public string Name;  // szName;
	    public int LongNameLength;     // dwLongNameLen;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=40)]
	    public string LongName;  // szLongName;
	}

	/// <summary>
	/// A public key blob prefix. The first four fields match PUBLICKEYSTRUC and the last three
	/// match RSAPUBKEY, so the modulus bytes follow this 16-byte prefix in the blob.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	internal struct PUBLIC_KEY_BLOB
	{ 
		public byte BlobType;
		public byte BlobVersion;
		public short Reserved;
		public int AlgorithmId;
		public int KeyMagic;
		/// <summary>
		/// BitLength is the modulus size in bits; for example, 2048 means 256 modulus bytes follow.
		/// </summary>
		public int BitLength;
		public int PublicExponent;
	}
}
