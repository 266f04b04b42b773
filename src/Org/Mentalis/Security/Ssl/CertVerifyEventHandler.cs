using Org.Mentalis.Security.Certificates;

namespace Org.Mentalis.Security.Ssl
{
	/// <summary>
	/// The delegate used to verify the <see cref="Certificate"/> of the remote end.
	/// </summary>
	public delegate void CertVerifyEventHandler(SecureSocket socket, Certificate remote, CertificateChain chain, VerifyEventArgs e);
}
