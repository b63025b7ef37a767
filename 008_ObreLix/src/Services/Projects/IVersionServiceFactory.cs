using QualeZo.FinancialStatements.Context;
using QualeZo.FinancialStatements.Context.Analyzers.InternalConsistency;
using QualeZo.Models;
using QualeZo.Models.Settings;
using ObreLix.Interfaces;
using ObreLix.Models.DataStorage;
using ObreLix.Models.DataStorage.Interfaces;
using ObreLix.Services.Logging;
using ObreLix.Services.TransferTickmarks;
using Microsoft.Extensions.Options;
using System.Text.Json;

namespace ObreLix.Services.Projects
{
    /// <summary>
    /// Contract of <see cref="VersionServiceFactory"/>.
    /// </summary>
    public interface IVersionServiceFactory
    {
        IVersionService CreateVersionService(string projectId);
    }
}
