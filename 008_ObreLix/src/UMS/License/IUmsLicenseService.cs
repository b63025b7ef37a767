using QualeZo.Services.License;
using QualeZo.Services.License.Enums;
using QualeZo.Services.License.Models;
using QualeZo.Utils;
using ObreLix.Services.Logging;
using ObreLix.UMS.ApiClient;
using ObreLix.UMS.ApiClient.Models;
using ObreLix.UMS.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ObreLix.UMS.License
{
    /// <summary>
    /// Contract of <see cref="UmsLicenseService"/>.
    /// </summary>
    public interface IUmsLicenseService : ILicenseService
    {
        bool SignInRequired { get; }

        bool CanSkipLogin { get; }

        Task<ErrorType> SignInUser();
    }
}
