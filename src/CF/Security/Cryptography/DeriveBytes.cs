/*
 * Abstract base for byte-derivation algorithms: subclasses supply GetBytes, which returns cb
 * derived bytes, and Reset.
 */
namespace CF.Security.Cryptography 
{
	/// <summary>
	/// <p>Base class for algorithms that derive byte sequences.</p>
	///
	/// @version	1.0.0
	/// @since		1.0.0
	/// @see		CF.Security.Cryptography
	/// </summary>
	public abstract class DeriveBytes 
	{
		/// <summary>
		/// <p>Returns the specified number of derived bytes.</p>
		/// </summary>
		/// <param name="cb"> Number of bytes to return. </param>
		/// <returns> The derived bytes. </returns>
		public abstract byte[] GetBytes(int cb);
		public abstract void Reset();
	}
}
