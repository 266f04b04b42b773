/*
 * Holds a license's product, license type, owner and expiry date as read-only values fixed at
 * construction, and reports expiry against the local clock.
 */
using System;
using Veltario.Util;

namespace Veltario.Licensing
{
    public class License
    {
        private readonly string productName;

        private readonly string licenseType;

        private readonly string owner;

        private readonly DateTime expirationDate;

        public License(string productName, string licenseType, string owner, DateTime expirationDate)
        {
            Preconditions.ThrowIfEmptyString(productName);
            Preconditions.ThrowIfEmptyString(licenseType);
            Preconditions.ThrowIfEmptyString(owner);
            this.productName = productName;
            this.licenseType = licenseType;
            this.owner = owner;
            this.expirationDate = expirationDate;
        }

        public string ProductName => productName;

        public string LicenseType => licenseType;

        public string Owner => owner;

        public DateTime ExpirationDate => expirationDate;

        /// <summary>
        /// Compares against the current local time on each read, so the same instance becomes
        /// expired once the clock passes expirationDate; a time exactly equal to the expiry does
        /// not yet count as expired.
        /// </summary>
        public bool IsExpired => DateTime.Now > expirationDate;
    }
}
