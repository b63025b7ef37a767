using QualeZo.Services;
using QualeZo.Utils;
using ObreLix.Services.Logging;
using System;
using System.IO;

namespace ObreLix.UMS.License
{
    /// <summary>
    /// Contract of <see cref="LicenseFileProvider"/>.
    /// </summary>
    public interface ILicenseFileProvider
    {
        bool LicenseFileExist();

        string GetLicenseFromFile();
    }
}
