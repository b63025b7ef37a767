/*
 * Specializes the QualeZo LicenseService only in where the license file is looked for; the
 * constructor passes everything to the base.
 */
using QualeZo.Services;
using QualeZo.Services.Api;
using QualeZo.Services.IsolatedStorage;
using QualeZo.Services.License;
using QualeZo.Utils;
using System.IO;

namespace ObreLix.Services
{
    public class PribevioLicenseService : LicenseService
    {
        public PribevioLicenseService(string expectedLicenseVersion, IApiService apiService, IIsolatedStorage isolatedStorage, IFileService fileService)
            : base(expectedLicenseVersion, apiService, isolatedStorage, fileService)
        {
        }

        /// <summary>
        /// Looks for license.txt under the value of Util.GetExecutablePath. If no file is there, it
        /// returns the path under that value's parent directory without checking whether it exists.
        /// </summary>
        protected override string GetLicensePath()
        {
            string licensePath = Path.Combine(Util.GetExecutablePath(), "license.txt");
            if (!File.Exists(licensePath))
            {
                licensePath = Path.Combine(Path.GetDirectoryName(Util.GetExecutablePath()), "license.txt");
            }
            return licensePath;
        }
    }
}
