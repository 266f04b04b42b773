using Org.Mentalis.Security.Certificates;

namespace Org.Mentalis.Security.Ssl
{
	/// <summary>
	/// The delegate for the <see cref="SecureSocket.CertificateRequest"/> event.
	/// </summary>
	public delegate void CertRequestEventHandler(SecureSocket socket, DistinguishedNameList acceptable, RequestEventArgs e);
}
