// Stand-in for BitMiracle.Docotic.LicenseManager of the BitMiracle.Docotic.Pdf package (not served).
// It is a licence check and stays in force: no key is made for it and the vendor's key check is not
// part of this stand-in, so no licence data can be verified and HasValidLicense stays false.
using System;
using System.Collections.Generic;

namespace BitMiracle.Docotic
{
    /// <summary>
    /// Holds the licence data the program adds and answers whether a verified licence is present.
    /// </summary>
    public static class LicenseManager
    {
        private static readonly List<KeyValuePair<string, string>> licenseData = new List<KeyValuePair<string, string>>();

        public static void AddLicenseData(string licenseKey, string licenseHolder)
        {
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                throw new ArgumentException("A licence key is required.", nameof(licenseKey));
            }
            lock (licenseData)
            {
                licenseData.Add(new KeyValuePair<string, string>(licenseKey, licenseHolder));
            }
        }

        /// <summary>
        /// A licence is valid only once the vendor has verified it; the stand-in holds no means of
        /// verification, so added data never counts as a valid licence.
        /// </summary>
        public static bool HasValidLicense
        {
            get
            {
                lock (licenseData)
                {
                    return licenseData.Exists(IsVerified);
                }
            }
        }

        private static bool IsVerified(KeyValuePair<string, string> data)
        {
            // No vendor verification key exists here and none is made up.
            return false;
        }
    }
}
