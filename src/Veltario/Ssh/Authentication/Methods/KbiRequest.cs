using Veltario.Ssh.Util;

namespace Veltario.Ssh.Authentication.Methods
{
	/// <summary> 
	/// The keyboard interactive authentication request.
	/// </summary>
	public class KbiRequest
	{
		/// <summary>
		///  Gets the request from a byte array.
		/// </summary>
		/// <param name="data">the data from which to construct this object.</param>
		/// <returns>a new KbiRequest object.</returns>
		public static KbiRequest RestoreFrom(byte[] data)
		{
			SshMemoryReader reader=new SshMemoryReader(data);

			try {
				string languageTag=reader.ReadString();
				string[] methods=reader.ReadNameList();
				return new KbiRequest(languageTag,methods);
			}
			catch (System.IO.IOException ioe) {
				throw new AuthenticationException(ioe);
			}
		}

		/// <summary> 
		/// Constructs a keyboard-interactive request.
		/// </summary>
		/// <param name="languageTag">the language tag.
		/// </param>
		/// <param name="methods">the method names.
		/// </param>
		public KbiRequest(string languageTag, string[] methods)
		{
			Veltario.Util.Assert.NotNull(languageTag);
			Veltario.Util.Assert.NotNull(methods);
			
            this.languageTag=languageTag;
            this.methods=methods;
		}

		/// <summary>
		/// Gets the language tag.
		/// </summary>
		public string LanguageTag
		{
			get
			{
				return languageTag;
			}
		}

		/// <summary>
		/// Gets the method names.
		/// </summary>
		public string[] Methods
		{
			get
			{
				return methods;
			}
		}

		/// <summary>
		/// Converts this object to an array of bytes.
		/// </summary>
		/// <returns>this object as an array of bytes.</returns>
		public byte[] ToArray()
		{
			SshMemoryWriter writer=new SshMemoryWriter();
			try {
				writer.WriteString(languageTag);
				writer.WriteNameList(methods);
				return writer.ToArray();
			}
			catch (System.IO.IOException) {
				// should never happen - this is instance resident memory
				return new byte[0];
			}
		}

		//
		// Fields
		//
		private readonly string languageTag;
		private readonly string[] methods;
	}
}
