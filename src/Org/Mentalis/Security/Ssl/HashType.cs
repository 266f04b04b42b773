/*
 * An internal flag telling whether data is already hashed.
 */
namespace Org.Mentalis.Security.Ssl
{
	internal enum HashType
	{
		Hashed = 1,
		Unhashed = 0
	}
}
