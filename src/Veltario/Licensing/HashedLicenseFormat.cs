using System;
using System.Text;
using Veltario.Util;

namespace Veltario.Licensing {
	
	/// <summary>
	/// Formats a License object as a signed string literal.
	/// Requires a valid ICrypter delegate and an IBinaryDataFormat
	/// delegate for generating and parsing signed license strings.
	/// <para>This class is thread-safe.</para>
	/// </summary>
	public class HashedLicenseFormat : ILicenseFormat {
		/// <summary>The literal separating the license entities</summary>
		private const string ENTITY_SEPARATOR		= ":";
		
		/// <summary>The literal separating the date into month, day and year</summary>
		private const string DATE_SEPARATOR			= "-";
		
		/// <summary>The formatting expression used to format the expiration date</summary>
		private const string DATE_FORMAT				= "MM-dd-yyyy";
		
		/// <summary>Use this encoding for performing the license verification</summary>
		private static readonly Encoding ENCODING	= Encoding.Unicode;
		
		/// <summary>Signs the input and verifies signatures</summary>
		private readonly ICrypter crypter;
		
		/// <summary>Determines the format of the hash signature</summary>
		private readonly IBinaryDataFormat format;
		
		/// <summary>
		/// Creates a Format instance with the specified crypter and format
		/// </summary>
		public HashedLicenseFormat(ICrypter crypter, IBinaryDataFormat format) {
			Assert.NotNull(crypter);
			Assert.NotNull(format);
			this.crypter	= crypter;
			this.format		= format;
		}
		
		/// <summary>
		/// Returns a signed string for the given license. 
		/// </summary>
		/// <param name="license">The license to format</param>
		public string Format(License license) {
			Assert.NotNull(license);
			string licenseStr		= GetLicenseString(license);
			/** append the signature produced by the crypter */
			byte[] signed			= crypter.Sign(ENCODING.GetBytes(licenseStr));
			return licenseStr + format.Format(signed);
		}
		
		/// <summary>
		/// Converts the signed license string to a License instance.
		/// </summary>
		/// <param name="licenseData">The signed license string</param>
		/// <exception cref="ArgumentException">thrown if the license is not valid</exception>
		public License Parse(string licenseData) {
			Assert.ValidString(licenseData);
			string[] tokens			= licenseData.Split(ENTITY_SEPARATOR.ToCharArray());
			string productName		= tokens[0];
			string licenseType		= tokens[1];
			string owner				= tokens[2];
			string[] dateTokens		= tokens[3].Split(DATE_SEPARATOR.ToCharArray());
			DateTime expires			= new DateTime(int.Parse(dateTokens[2]), int.Parse(dateTokens[0]), int.Parse(dateTokens[1]));
			string signature			= tokens[4];
			
			/** verify the license */
			License license			= new License(productName, licenseType, owner, expires);
			if (!crypter.Verify(ENCODING.GetBytes(GetLicenseString(license)), format.Parse(signature))) {
				throw new ArgumentException("bad license");
			}
			return license;
		}
		
		/******************************* PRIVATE  ******************************/

		/// <summary>
		/// Return a string with all entities of this license, each followed
		/// by the entity separator.
		/// </summary>
		private string GetLicenseString(License license) {
			string[] licenseParts	= new String[]{
				license.ProductName,
				license.LicenseType, 
				license.Owner,
				license.ExpirationDate.ToString(DATE_FORMAT)
			};
			return String.Join(ENTITY_SEPARATOR, licenseParts) + ENTITY_SEPARATOR;
		}
	}
}
