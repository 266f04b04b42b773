using System;

namespace Veltario.Licensing
{
	/// <summary>
	/// Licence check of one product: a key passes when it parses, carries a valid signature, names
	/// this product and has not expired.
	/// </summary>
	public abstract class LicenseBase
	{
		private readonly string productName;

		private readonly LicenseValidator validator;

		protected LicenseBase(string productName, LicenseValidator validator)
		{
			Veltario.Util.Preconditions.ThrowIfEmptyString(productName);
			Veltario.Util.Preconditions.ThrowIfNullDefault(validator);
			this.productName = productName;
			this.validator = validator;
		}

		/// <summary>
		/// Checks the licence key; throws when it is not a valid, current licence for this product.
		/// </summary>
		/// <param name="licenseKey">The signed licence string</param>
		public void Verify(string licenseKey)
		{
			License license = validator.Parse(licenseKey);
			if (license.ProductName != productName)
			{
				throw new ArgumentException("license is for another product");
			}
			if (license.IsExpired)
			{
				throw new ArgumentException("license expired");
			}
		}
	}
}
