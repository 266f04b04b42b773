/*
 * Byte-backed enums whose values are SSL/TLS wire codes for alert levels, alert descriptions,
 * handshake message types and record content types, so each casts directly to or from one protocol
 * byte. It also holds internal message-direction and hash-step enums.
 */
namespace Org.Mentalis.Security.Ssl.Shared
{
	internal enum AlertLevel : byte
	{
		Warning = 1, Fatal = 2
	}

	internal enum AlertDescription : byte
	{
		/// <summary>
		/// UnsupportedCertificate (43) sits at the end, out of numeric order; only the values
		/// matter, not the order.
		/// </summary>
		CloseNotify = 0, UnexpectedMessage = 10, BadRecordMac = 20, DecryptionFailed = 21, RecordOverflow = 22, DecompressionFailure = 30, HandshakeFailure = 40,
		BadCertificate = 42, CertificateRevoked = 44, CertificateExpired = 45, CertificateUnknown = 46, IllegalParameter = 47, UnknownCa = 48, AccessDenied = 49, DecodeError = 50, DecryptError = 51,
		ExportRestriction = 60, ProtocolVersion = 70, InsufficientSecurity = 71, InternalError = 80, UserCanceled = 90, NoRenegotiation = 100, UnsupportedCertificate = 43
	}

	internal enum HandshakeType : byte
	{
		HelloRequest = 0, ClientHello = 1, ServerHello = 2, Certificate = 11, ServerKeyExchange = 12, CertificateRequest = 13, ServerHelloDone = 14, CertificateVerify = 15, ClientKeyExchange = 16,
		Finished = 20, Vendor1 = 253, Vendor2 = 254, Vendor3 = 255
	}

	internal enum MessageType
	{
		Outgoing = 0, Incoming = 1
	}

	/// <summary>
	/// Each record header begins with one of these content codes.
	/// </summary>
	internal enum ContentType : byte
	{
		ChangeCipherSpec = 20, Alert = 21, Handshake = 22, ApplicationData = 23
	}

	internal enum HashUpdate
	{
		Start = 0, Append = 1, Finish = 2, Clear = 3
	}
}
