using System;
using System.Globalization;

namespace Veltario.Util
{
	/// <summary>
	/// An immutable integer of any size with the Java-style members the key exchange code uses,
	/// over <see cref="System.Numerics.BigInteger"/>.
	/// </summary>
	public class BigInteger
	{
		/// <summary>The value 1.</summary>
		public static readonly BigInteger ONE = new BigInteger(System.Numerics.BigInteger.One);

		/// <summary>The value 2.</summary>
		public static readonly BigInteger TWO = new BigInteger(new System.Numerics.BigInteger(2));

		/// <summary>
		/// Parses a number written in base 10 or 16, with an optional leading minus sign.
		/// </summary>
		public BigInteger(string value, int radix)
		{
			Assert.NotNull(value);
			Assert.Truth(radix == 10 || radix == 16, "unsupported radix: " + radix);
			bool negative = value.StartsWith("-");
			string digits = negative ? value.Substring(1) : value;
			System.Numerics.BigInteger parsed = radix == 16
				? System.Numerics.BigInteger.Parse("0" + digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture)
				: System.Numerics.BigInteger.Parse(digits, NumberStyles.None, CultureInfo.InvariantCulture);
			this.value = negative ? -parsed : parsed;
		}

		/// <summary>
		/// Creates a random number from 0 to 2<sup>numBits</sup> - 1.
		/// </summary>
		public BigInteger(int numBits, Random rnd)
		{
			Assert.GreaterOrEqual(numBits, 0, "bad bit count: " + numBits);
			byte[] bytes = new byte[numBits / 8 + 1];
			rnd.NextBytes(bytes);
			bytes[bytes.Length - 1] = 0;
			if (numBits % 8 != 0)
				bytes[bytes.Length - 2] &= (byte)((1 << (numBits % 8)) - 1);
			value = new System.Numerics.BigInteger(bytes);
		}

		/// <summary>
		/// Creates a number from its big-endian two's complement bytes.
		/// </summary>
		public BigInteger(byte[] data)
		{
			Assert.NotNull(data);
			byte[] little = (byte[])data.Clone();
			Array.Reverse(little);
			value = new System.Numerics.BigInteger(little);
		}

		private BigInteger(System.Numerics.BigInteger value)
		{
			this.value = value;
		}

		/// <summary>
		/// The shortest big-endian two's complement bytes of the number (one zero byte for 0).
		/// </summary>
		public byte[] toByteArray()
		{
			byte[] bytes = value.ToByteArray();
			Array.Reverse(bytes);
			return bytes;
		}

		/// <summary>
		/// The number of bits of the shortest two's complement form, without the sign bit.
		/// </summary>
		public int bitLength()
		{
			System.Numerics.BigInteger v = value.Sign < 0 ? -(value + 1) : value;
			byte[] bytes = v.ToByteArray();
			int bits = (bytes.Length - 1) * 8;
			for (int top = bytes[bytes.Length - 1]; top != 0; top >>= 1)
				bits++;
			return bits;
		}

		/// <summary>
		/// Returns this<sup>exponent</sup> mod modulus.
		/// </summary>
		public BigInteger modPow(BigInteger exponent, BigInteger modulus)
		{
			return new BigInteger(System.Numerics.BigInteger.ModPow(value, exponent.value, modulus.value));
		}

		/// <summary>
		/// Compares with another number: negative, zero or positive.
		/// </summary>
		public int compareTo(BigInteger other)
		{
			return value.CompareTo(other.value);
		}

		/// <summary>
		/// The number in base 10.
		/// </summary>
		public override string ToString()
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		private readonly System.Numerics.BigInteger value;
	}
}
