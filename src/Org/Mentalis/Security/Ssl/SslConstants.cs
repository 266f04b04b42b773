/*
 * Small internal enums for SSL status, a control type and a data type.
 */
namespace Org.Mentalis.Security.Ssl
{
	internal enum SslStatus
	{
		Failed = 2, Pending = 1, Closed = 3, Ok = 0
	}

	internal enum ControlType
	{
		Primary = 1, Secondary = 2, Unspecified = 0
	}

	internal enum DataType
	{
		Binary = 0, Textual = 1
	}
}
