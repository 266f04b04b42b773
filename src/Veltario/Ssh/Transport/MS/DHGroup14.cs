using Veltario.Ssh.Util;
using Veltario.Util;

//-----------------------ms version----------------------
namespace Veltario.Ssh.Transport.MS
{
	/// <summary> 
	/// The diffie-hellman-group14-sha1 (oakley_fourteenth group) key exchange method.
	/// </summary>
    /// <remarks>
	/// The algorithm for arriving at a shared secret is implemented 
	/// as described in draft-ietf-secsh-transport-18.txt section 6.2.
	/// </remarks>
	/// 
	public sealed class DHGroup14:DHGroup1
	{
		/// <summary> 
		/// The algorithm name for this form of key exchange.
		/// </summary>
		private const string name="diffie-hellman-group14-sha1";

		private static readonly BigInteger p=new BigInteger
			("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF",16);

		/// <summary> 
		/// Constructs the diffie-hellman-group14-sha1 key exchange method.
		/// </summary>
		public DHGroup14():base(name,G,p)
		{
		}
	}
}
