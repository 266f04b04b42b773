using System.Runtime.InteropServices;
using StructLayout = System.Runtime.InteropServices.StructLayoutAttribute;
using LayoutKind = System.Runtime.InteropServices.LayoutKind;

namespace Org.Mentalis.Security.Cryptography
{
	#region Enumerations
	/// <summary>
	/// Defines the type of protection on a private key
	/// </summary>
	public enum ProtectionType 
	{
		/// <summary>
		/// No extra protection. Anyone who has access to this key
		/// has complete control over it.
		/// </summary>
		LocalMachine = 0, 

		/// <summary>
		/// The user is asked to enter a password before using this private key.
		/// </summary>
		CurrentUser = 1
	}
	#endregion
}
