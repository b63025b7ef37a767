using QualeZo.Services.License;
using QualeZo.Services.License.Enums;
using ObreLix.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObreLix.UMS.License
{
    /// <summary>
    /// Contract of <see cref="UmsLicenseCheckService"/>.
    /// </summary>
    public interface IUmsLicenseCheckService : ILicenseCheckService
    {
        bool SignInRequired { get; }
    }
}
