using QualeZo.Services.Api;
using QualeZo.Services.Api.Models;
using QualeZo.Utils;
using ObreLix.Models.Settings;
using ObreLix.Services.Logging;
using ObreLix.UMS.ApiClient.Models;
using ObreLix.UMS.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ObreLix.UMS.ApiClient
{
    /// <summary>
    /// Contract of <see cref="AuthClient"/>.
    /// </summary>
    public interface IAuthClient
    {
        Task<ErrorType> RefreshTokensWithOneTimeCodeAsync();

        Task<ErrorType> RefreshAccessTokenAsync();

        Task<ErrorType> RefreshLicenseAsync(string companyId, string companySubject);
    }
}
