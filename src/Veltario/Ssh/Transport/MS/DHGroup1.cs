using Veltario.Ssh.Util;
using Veltario.Util;

//-----------------------ms version----------------------
namespace Veltario.Ssh.Transport.MS
{
	/// <summary> The diffie-hellman-group1-sha1 (oakley_second group) key exchange method.
    /// </summary>
    /// <remarks>
	/// The algorithm for arriving at a shared secret is implemented 
	/// as described in draft-ietf-secsh-transport-18.txt section 6.2.
	/// </remarks>
	/// 
	public class DHGroup1:DHKeyExchange
	{
		/// <summary> 
		/// The algorithm name for this form of key exchange.
		/// </summary>
		private const string name="diffie-hellman-group1-sha1";
		
		protected static readonly BigInteger G=BigInteger.TWO;

		private static readonly BigInteger p=new BigInteger
			("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE65381FFFFFFFFFFFFFFFF",
			16);

        /// <summary> 
		/// Constructs the diffie-hellman-group1-sha1 key exchange method.
        /// </summary>
        public DHGroup1() : this(name,G,p)
		{
		}

		/// <summary> 
        /// Constructs a new Diffie-Hellman key exchange method which
        /// is identified by a certain algorithm name which uses <i>g</i> and <i>p</i>
        /// as part of its Diffie-Hellman key parameters.
        /// 
        /// </summary>
        /// <param name="name">the key exchange algorithm name.
        /// </param>
        /// <param name="g">the generator.
        /// </param>
        /// <param name="p">the modulus.
        /// </param>
		protected DHGroup1(string name, BigInteger g, BigInteger p):base(name,g,p,new MSHash(new System.Security.Cryptography.SHA1CryptoServiceProvider()))
		{
		}
	}
}
