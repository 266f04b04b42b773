using System;
using Veltario.Util;
using Veltario.Ssh.Util;
using Veltario.Ssh.Transport.Messages;

namespace Veltario.Ssh.Transport
{
	/// <summary> 
	/// An abstract superclass of Diffie-Hellman key exchange methods.
	/// </summary>
	abstract public class DHKeyExchange : IKeyExchange, IAlgorithm
	{
		/// <summary> 
        /// Constructs a new Diffie-Hellman key exchange method which
        /// is identified by a certain algorithm name which uses <i>g</i> and <i>p</i>
        /// as part of its Diffie-Hellman key parameters, and <i>sig</i>
        /// as part of its signature parameters.
        /// 
        /// </summary>
        /// <param name="name">the key exchange algorithm name.
        /// </param>
        /// <param name="g">the generator.
        /// </param>
        /// <param name="p">the modulus.
        /// </param>
        /// <param name="hash">the hashing algorithm.
        /// </param>
		protected DHKeyExchange(string name, BigInteger g, BigInteger p, IHash hash)
		{
			Assert.NotNull(name);
			Assert.NotNull(g);
			Assert.NotNull(p);
			Assert.NotNull(hash);

			this.name = name;
			this.g = g;
			this.p = p;
			this.hash = hash;
		}
		/// <summary>
		///  Gets the algorithm name of the key exchange method.
		/// </summary>
		public string Name
		{
			get{ return name;}
		}

		/// <summary> 
		/// Runs the key exchange algorithm as a client to produce a
		/// session id and a shared secret.
		/// </summary>
		/// <param name="transport">the underlying transport 
		/// for sending and receiving messages.
		/// </param>
		/// <param name="checkServerKeySignature">to ensure that the remote server's host key belongs to
		/// the server or not. 
		/// </param>
		/// <param name="format">to gain ability to construct the host key.
		/// </param>
		/// <returns> a key creator responsible for generating encryption, MAC,
		/// and compression keys.
		/// </returns>
		public KeyCreator RunClient(Transport transport, bool checkServerKeySignature, IHostKeyFormat format)
		{
			AddMessages(transport);
			BuildPublickKey();
			SshMsgKexDhInit init=new SshMsgKexDhInit(publicKey);
			transport.SendMessage(init);
			SshMsgKexDhReply reply = GetKexDhReply(transport);
			BigInteger s=reply.F;
			CheckFactor(s);
			BigInteger k=CreateSharedSecret(s);

			byte[] hostKey=reply.ServerHostKey;
			byte[] id=GetSessionId(transport,hostKey,publicKey,s,k);

			if (checkServerKeySignature)
				format.VerifySignature(reply.Signature,id,hostKey);

			return new KeyCreator(k,id,this.hash);
		}

		/// <summary> Runs the key exchange algorithm as a server to produce a
		/// session id and a shared secret.
		/// 
		/// </summary>
		/// <param name="transport">the underlying transport for sending and
		/// receiving messages.
		/// </param>
		/// <returns> a key creator responsible for generating encryption, MAC,
		/// and compression keys.
		/// </returns>
		public KeyCreator RunServer(Transport transport, Object keyPair, IHostKeyFormat format)
		{
			AddMessages(transport);
			BuildPublickKey();
			SshMsgKexDhInit kexDhInit = GetKexDhInit(transport);
			BigInteger s=kexDhInit.E;
			CheckFactor(s);
			BigInteger k=CreateSharedSecret(s);
			byte[] hostKey=format.FormatKey(keyPair);

			byte[] id=GetSessionId(transport,hostKey,kexDhInit.E,publicKey,k);
			byte[] signature=format.Sign(id,keyPair);
			SshMsgKexDhReply kexDhReply=new SshMsgKexDhReply(hostKey,publicKey,signature);
			transport.SendMessage(kexDhReply);

			return new KeyCreator(k,id,this.hash);
		}

		//create public and private key
		private void BuildPublickKey()
		{
			privateKey=new BigInteger(p.bitLength()-1, new SecureRandom());
			publicKey=g.modPow(privateKey,p);
		}

		//check e, s from transport
		private SshMsgKexDhReply GetKexDhReply(Transport transport)
		{
			Message reply=transport.ReceiveMessage();

			if (!(reply is SshMsgKexDhReply) && transport.CurrentSuite.ServerMessage.FirstKexPacketFollows)
				reply=transport.ReceiveMessage();

			if (!(reply is SshMsgKexDhReply))
				throw new TransportException("unexpected server message: " + reply.Type);

			return (SshMsgKexDhReply)reply;
		}

		//check e, s from transport
		private SshMsgKexDhInit GetKexDhInit(Transport transport)
		{
			Message init=transport.ReceiveMessage();

			if (!(init is SshMsgKexDhInit) && transport.CurrentSuite.ClientMessage.FirstKexPacketFollows)
				init=transport.ReceiveMessage();

			if (!(init is SshMsgKexDhInit))
				throw new TransportException("unexpected client message: " + init.Type);
			return (SshMsgKexDhInit)init;
		}

		//create the key(k)
		private BigInteger CreateSharedSecret(BigInteger s)
		{
			return s.modPow(privateKey,p);
		}

		//check 1 <= s < p condition
		private void CheckFactor(BigInteger s)
		{
			if (s.compareTo(BigInteger.ONE) < 0 || s.compareTo(p) >= 0)
				throw new TransportException("bad remote public key: " + s);
		}

		//create the session id
		private byte[] GetSessionId(Transport transport,byte[] k_s,BigInteger e,BigInteger f,BigInteger k)
		{
			SshMemoryWriter hashData=new SshMemoryWriter();
			AlgorithmSuite suite=transport.CurrentSuite;

			hashData.WriteString(transport.ClientVersion.ToString());
			hashData.WriteString(transport.ServerVersion.ToString());
			hashData.WriteString(suite.ClientMessage.ToArray());
			hashData.WriteString(suite.ServerMessage.ToArray());
			hashData.WriteString(k_s);
			hashData.WriteMpint(e);
			hashData.WriteMpint(f);
			hashData.WriteMpint(k);

			return hash.Compute(hashData.ToArray());
		}

		//
		// Fields
		//

		/// <summary> The generator.</summary>
		protected readonly BigInteger g;

		/// <summary> The modulus.</summary>
		protected readonly BigInteger p;

		/// <summary> The key exchange algorithm name.</summary>
		protected readonly string name;

		/// <summary> The hashing algorithm.</summary>
		protected readonly IHash hash;

		/// <summary> The public key</summary>
		protected BigInteger publicKey=null;

		/// <summary> The private key</summary>
		protected BigInteger privateKey=null;

		protected static void AddMessages(Transport transport)
		{
			transport.RegisterMessage(SshMsgKexDhInit.CREATOR);
			transport.RegisterMessage(SshMsgKexDhReply.CREATOR);
		}

		/// <summary> A random source backed by a cryptographic generator.</summary>
		private sealed class SecureRandom : System.Random
		{
			private readonly System.Security.Cryptography.RandomNumberGenerator generator =
				new System.Security.Cryptography.RNGCryptoServiceProvider();

			protected override double Sample()
			{
				byte[] buffer = new byte[8];
				generator.GetBytes(buffer);
				return (BitConverter.ToUInt64(buffer, 0) >> 11) / (double)(1UL << 53);
			}

			public override int Next()
			{
				return (int)(Sample() * int.MaxValue);
			}

			public override void NextBytes(byte[] buffer)
			{
				generator.GetBytes(buffer);
			}
		}
	}
}
