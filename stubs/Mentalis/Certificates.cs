// Stand-in for Org.Mentalis.Security.Certificates (Certificate, CertificateChain, CertificateStatus,
// DistinguishedNameList) of the Mentalis Security Library, which can't be had: only the members the
// e-mail code calls, over System.Security.Cryptography.X509Certificates.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Org.Mentalis.Security.Certificates
{
	/// <summary>An X.509 certificate.</summary>
	public class Certificate
	{
		private readonly X509Certificate2 certificate;

		internal Certificate(X509Certificate certificate)
		{
			this.certificate = new X509Certificate2(certificate);
		}

		/// <summary>The certificate as text, with all its fields when verbose.</summary>
		public string ToString(bool verbose)
		{
			return certificate.ToString(verbose);
		}
	}

	/// <summary>A certificate with the chain that leads from it to a trusted root.</summary>
	public class CertificateChain
	{
		private readonly X509Certificate2 leaf;
		private readonly X509Chain chain = new X509Chain();

		internal CertificateChain(X509Certificate leaf)
		{
			this.leaf = new X509Certificate2(leaf);
			chain.Build(this.leaf);
		}

		/// <summary>The certificates of the chain, the end certificate first.</summary>
		public Certificate[] GetCertificates()
		{
			Certificate[] list = new Certificate[chain.ChainElements.Count];
			for (int i = 0; i < list.Length; i++)
				list[i] = new Certificate(chain.ChainElements[i].Certificate);
			return list;
		}

		/// <summary>Verifies the chain for the given use and that the end certificate names commonName.</summary>
		public CertificateStatus VerifyChain(string commonName, AuthType type)
		{
			X509Chain check = new X509Chain();
			check.ChainPolicy.ApplicationPolicy.Add(new Oid(type == AuthType.Server ? "1.3.6.1.5.5.7.3.1" : "1.3.6.1.5.5.7.3.2"));
			// The same policy as the handshake, which checks no revocation.
			check.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
			if (!check.Build(leaf))
			{
				X509ChainStatusFlags flags = X509ChainStatusFlags.NoError;
				foreach (X509ChainStatus s in check.ChainStatus)
					flags |= s.Status;
				if ((flags & X509ChainStatusFlags.NotTimeValid) != 0)
					return CertificateStatus.Expired;
				if ((flags & (X509ChainStatusFlags.UntrustedRoot | X509ChainStatusFlags.PartialChain)) != 0)
					return CertificateStatus.UntrustedRoot;
				return CertificateStatus.InvalidChain;
			}
			if (commonName != null && !string.Equals(commonName, leaf.GetNameInfo(X509NameType.DnsName, false), StringComparison.OrdinalIgnoreCase))
				return CertificateStatus.NoCNMatch;
			return CertificateStatus.ValidCertificate;
		}
	}

	/// <summary>The outcome of <see cref="CertificateChain.VerifyChain"/>.</summary>
	public enum CertificateStatus
	{
		/// <summary>The certificate is valid.</summary>
		ValidCertificate,
		/// <summary>The chain does not end at a trusted root.</summary>
		UntrustedRoot,
		/// <summary>A certificate of the chain is out of its validity period.</summary>
		Expired,
		/// <summary>The chain is not valid for another reason (revoked, wrong usage...).</summary>
		InvalidChain,
		/// <summary>The certificate does not carry the expected name.</summary>
		NoCNMatch
	}

	/// <summary>The names of the certificate authorities a server accepts (client certificates are not done).</summary>
	public class DistinguishedNameList
	{
	}
}
