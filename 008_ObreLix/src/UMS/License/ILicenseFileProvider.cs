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
