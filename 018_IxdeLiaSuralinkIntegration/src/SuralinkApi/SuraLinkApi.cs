/*
 * Reads engagements, their files and firm users through ISuraLinkHttpClient, and downloads files
 * into a folder under the user's application data. Every list call goes through
 * GetMultipleDataPages, which asks for the first page with offset 0 and limit 100 and then follows
 * NextPage links until none is left. GetEngagements and GetFiles start one Task.Run per item and
 * wait on Task.WhenAll, so access checks, client-name lookups and downloads run concurrently.
 * Public methods log elapsed time and rethrow failures, while GetFile turns a failed request or
 * write into a result whose FilePath is null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IxdeLia.SuralinkIntegration.Services;
using IxdeLia.SuralinkIntegration.Services.Interfaces;
using IxdeLia.SuralinkIntegration.SuralinkApi.Exceptions;
using IxdeLia.SuralinkIntegration.SuralinkApi.Models.FileDownload;
using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.Engagement;
using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.EngagementAccess;
using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.EngagementFiles;
using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.FileDownload;
using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.User;
using log4net;
using System.Text.Json;
using FileInfo = IxdeLia.SuralinkIntegration.SuraLinkApi.Models.EngagementFiles.FileInfo;

namespace IxdeLia.SuralinkIntegration.SuraLinkApi;

public class SuraLinkApi : ISuraLinkApi
{
    /// <summary>
    /// Download target; GetFile calls Directory.CreateDirectory on it before each download, so it
    /// need not exist beforehand.
    /// </summary>
    public static readonly string SuralinkFolder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "IxdeLia",
        "Suralink"
        );

    private readonly ISuraLinkHttpClient httpClient;
    private readonly IFileService fileService;
    private readonly ILog logger;

    /// <summary>
    /// Sent as the limit value of the first page request only; later pages are fetched through the
    /// server-given NextPage link with no added query.
    /// </summary>
    private const string MaxSuralinkPageSize = "100";

    public SuraLinkApi(ISuraLinkHttpClient suralinkHttpClient, IFileService fileService, ILog logger)
    {
        this.httpClient = suralinkHttpClient;
        this.fileService = fileService;
        this.logger = logger;
    }

    /// <summary>
    /// Returns the file records of one engagement across every page; the catch blocks only log and
    /// time the call, then rethrow the original exception.
    /// </summary>
    public async Task<List<FileInfo>> GetEngagementFiles(int engagementId)
    {
        logger.Debug($"\"{nameof(GetEngagementFiles)}\" invoked with {{{engagementId}}}");
        var sw = Stopwatch.StartNew();
        try
        {
            // Relative path without a version segment; SuraLinkHttpClient prepends the base
            // address and version.
            var endpoint = $"/files/engagement/{engagementId}";
            var engagementFiles = await GetMultipleDataPages<EngagementFilesResponse, FileInfo>(endpoint);
            logger.Debug($"\"{nameof(GetEngagementFiles)}\" took {sw.ElapsedMilliseconds}ms");
            return engagementFiles;
        }
        catch (SuralinkApiException exception)
        {
            logger.Error($"Suralink exception from task \"{nameof(GetEngagementFiles)}\", responseCode {exception.ResponseCode}, message \"{exception.Message}\"");
            logger.Debug($"\"{nameof(GetEngagementFiles)}\" took {sw.ElapsedMilliseconds}ms");
            throw;
        }
        catch (Exception exception)
        {
            logger.Error($"\"{nameof(GetEngagementFiles)}\" throws {exception.GetType().Name} with \"{exception.Message}\" and {exception}");
            logger.Debug($"\"{nameof(GetEngagementFiles)}\" took {sw.ElapsedMilliseconds}ms");
            throw;
        }
    }

    /// <summary>
    /// Lists every engagement, then keeps only those the user may see: admins keep all of them, and
    /// other users keep those whose access list contains their Id. Each kept engagement has its
    /// ClientName filled in. Task.WhenAll returns results in task order, so the listing order is
    /// kept, and one failing detail task makes the whole call throw.
    /// </summary>
    public async Task<List<Engagement>> GetEngagements(FirmUser user)
    {
        logger.Debug("\"GetEngagements\" invoked with " + JsonSerializer.Serialize(user));

        var sw = Stopwatch.StartNew();
        try
        {
            // The full listing is fetched whatever the user; access filtering happens per
            // engagement afterwards.
            var engagements = await GetMultipleDataPages<EngagementsResponse, Engagement>($"/engagements");

            if (engagements == null)
            {
                logger.Error($"Total of 0 Engagements found");
                logger.Debug($"\"{nameof(GetEngagements)}\" took {sw.ElapsedMilliseconds}ms");
                return null;
            }

            var engagementTask = new List<Task<Engagement>>();
            var engeagements = engagements.Count;
            for (var i = 0; i < engeagements; i++)
            {
                // eng is declared inside the loop body, so each lambda captures its own engagement
                // rather than a shared variable.
                var eng = engagements[i];
                engagementTask.Add(Task.Run(() => GetEngagementDetailsTask(user, eng)));
            }

            // A null result marks an engagement without access. Example: with 3 engagements and a
            // non-admin listed only on the second, the result holds one engagement.
            var result = (await Task.WhenAll(engagementTask)).Where(e => e != null).ToList();
            logger.Debug($"\"{nameof(GetEngagements)}\" took {sw.ElapsedMilliseconds}ms");
            return result;
        }
        catch (SuralinkApiException exception)
        {
            logger.Error($"Suralink exception from task \"{nameof(GetEngagements)}\", responseCode {exception.ResponseCode}, message \"{exception.Message}\"");
            logger.Debug($"\"{nameof(GetEngagements)}\" took {sw.ElapsedMilliseconds}ms");
            throw;
        }
        catch (Exception exception)
        {
            logger.Error($"\"{nameof(GetEngagements)}\" throws {exception.GetType().Name} with \"{exception.Message}\" and {exception}");
            logger.Debug($"\"{nameof(GetEngagements)}\" took {sw.ElapsedMilliseconds}ms");
            throw;
        }
    }

    /// <summary>
    /// Returns the same engagement instance, mutated with ClientName, when the user is an admin or
    /// on its access list, and null otherwise. Admins skip the access request, so they cost one
    /// HTTP call per engagement instead of two.
    /// </summary>
    private async Task<Engagement> GetEngagementDetailsTask(FirmUser user, Engagement engagement)
    {
        try
        {
            var isAdmin = Role.Admin == user.Role;
            var getEngagements = false;
            if (!isAdmin)
            {
                getEngagements = await CheckUserAccess(engagement.Id, user.Id);
            }

            if (isAdmin || getEngagements)
            {
                engagement.ClientName = await GetClientName(engagement.ClientId);
                return engagement;
            }

            return null;
        }
        catch (SuralinkApiException exception)
        {
            logger.Error($"Suralink exception from task \"{nameof(GetEngagementDetailsTask)}\", responseCode {exception.ResponseCode}, message \"{exception.Message}\"");
            throw;
        }
        catch (Exception exception)
        {
            logger.Error("exception from task \"GetEngagementDetailsTask\" with message \"" + exception.Message + "\"");
            throw;
        }
    }

    /// <summary>
    /// Fetches the engagement's access list and reports whether any entry has the given user id. A
    /// null body counts as no access, while a non-success status surfaces as SuralinkApiException
    /// from the client.
    /// </summary>
    private async Task<bool> CheckUserAccess(int engagementId, int userId)
    {
        var endpoint = $"/engagements/{engagementId}/access";
        List<EngagementAccessUser> engagementAccessUsers = null;
        engagementAccessUsers = await httpClient.GetAsync<List<EngagementAccessUser>>(endpoint);
        if (engagementAccessUsers == null)
        {
            return false;
        }

        return engagementAccessUsers.Exists(x => x.UserId == userId);
    }

    /// <summary>
    /// The client endpoint is read as a list, and the first entry's name is used; a null or empty
    /// list yields a null ClientName rather than an error.
    /// </summary>
    private async Task<string> GetClientName(int clientId)
    {
        var endpoint = $"/clients/{clientId}";
        var client = await httpClient.GetAsync<List<ClientInfo>>(endpoint);
        return client?.FirstOrDefault()?.OrganizationName;
    }

    /// <summary>
    /// Starts one download per request concurrently and returns the results in request order.
    /// GetFile catches its own request and write failures, so those appear as results with a null
    /// FilePath. The catch here sees failures outside GetFile's try, such as a null request list or
    /// a failing folder creation.
    /// </summary>
    public async Task<List<FileDownloadResult>> GetFiles(List<FileDownloadRequest> downloadRequestList)
    {
        logger.Debug("\"GetFiles\" invoked " + JsonSerializer.Serialize(downloadRequestList));
        var sw = Stopwatch.StartNew();
        var tasks = new List<Task<FileDownloadResult>>();
        try
        {
            foreach (var request in downloadRequestList)
            {
                // foreach gives each iteration its own request variable, so every lambda downloads
                // its own request.
                tasks.Add(Task.Run(async () => await GetFile(request)));
            }

            var filesResult = (await Task.WhenAll(tasks)).ToList();
            logger.Debug($"\"{nameof(GetFiles)}\" took {sw.ElapsedMilliseconds}ms");
            return filesResult;
        }
        catch (Exception exception)
        {
            logger.Error($"\"{nameof(GetFiles)}\" method throws " + exception.GetType().Name + " with \"" + exception.Message + "\"");
            logger.Debug($"\"{nameof(GetFiles)}\" took {sw.ElapsedMilliseconds}ms");
            throw;
        }
    }

    /// <summary>
    /// Loads the whole firm user list on every call and compares Email ignoring case under the
    /// current culture. SingleOrDefault gives null when nobody matches and throws
    /// InvalidOperationException when two users share the address ignoring case.
    /// </summary>
    public async Task<FirmUser> FindUserByEmail(string email)
    {
        logger.Debug("\"FindUserByEmail\" invoked with " + email);
        var firmUsers = await GetUserList(nameof(FindUserByEmail));
        return firmUsers?.SingleOrDefault(x => string.Equals(x.Email, email, StringComparison.CurrentCultureIgnoreCase));
    }

    /// <summary>
    /// Downloads one file into SuralinkFolder. The local name carries the file id, so two files
    /// named report.pdf with ids 7 and 9 become report_7.pdf and report_9.pdf and do not collide,
    /// while the result's FileName stays the plain report.pdf. Failed results carry no ids, only
    /// FileName.
    /// </summary>
    private async Task<FileDownloadResult> GetFile(FileDownloadRequest request)
    {
        var fileWithExt = request.FileName + '.' + request.FileType;
        // Sanitizing covers the whole composed name, including the id and extension.
        var fileName = ToLocalFileName($"{request.FileName}_{request.FileId}.{request.FileType}");
        Directory.CreateDirectory(SuralinkFolder);
        var fullPathName = Path.Combine(SuralinkFolder, fileName);

        var sw = Stopwatch.StartNew();
        try
        {
            var queryParams = new Dictionary<string, string>
            {
                                { "fileId", request.FileId.ToString()  },
                                { "requestId", request.RequestId.ToString() },
                                { "auditId", request.AuditId.ToString()  }
            };
            // The ids travel as query parameters, appended after the token by SuraLinkHttpClient.
            var fileBytes = await httpClient.GetFileAsync("/files/engagement", queryParams);

            // A null body is reported like a failure: the name only, with no path.
            if (fileBytes == null)
            {
                return new FileDownloadResult()
                {
                    FileName = fileWithExt,
                    FilePath = null
                };
            }

            fileService.WriteAllBytes(fullPathName, fileBytes);

            return new FileDownloadResult()
            {
                FileName = fileWithExt,
                FilePath = fullPathName,
                EngagementId = request.AuditId.ToString(),
                FileId = request.FileId.ToString(),
                RequestId = request.RequestId.ToString()
            };
        }
        catch (SuralinkApiException apiException)
        {
            logger.Error($"Suralink exception from task \"{nameof(GetFile)}\", responseCode {apiException.ResponseCode}, message \"{apiException.Message}\"");
            logger.Debug($"\"{nameof(GetFile)}\" took {sw.ElapsedMilliseconds}ms");

            return new FileDownloadResult()
            {
                FileName = fileWithExt,
                FilePath = null
            };
        }
        catch (Exception exception)
        {
            logger.Error($"\"{nameof(GetFile)}\" throws {exception.GetType().Name} with \"{exception.Message}\" and {exception}");
            logger.Debug($"\"{nameof(GetFile)}\" took {sw.ElapsedMilliseconds}ms");

            return new FileDownloadResult()
            {
                FileName = fileWithExt,
                FilePath = null
            };
        }
    }

    /// <summary>
    /// Replaces each character listed by Path.GetInvalidFileNameChars with an underscore, one for
    /// one, so the length is kept; on Windows a:b.pdf becomes a_b.pdf.
    /// </summary>
    private static string ToLocalFileName(string name)
    {
        var invalidChars = Path.GetInvalidFileNameChars();
        return new string(name.Select(c => invalidChars.Contains(c) ? '_' : c).ToArray());
    }

    /// <summary>
    /// Returns the firm user with the given id, or null when there is none; every user page is
    /// fetched on each call.
    /// </summary>
    public async Task<FirmUser> IsUserValid(int userId)
    {
        logger.Debug($"\"{nameof(IsUserValid)}\" invoked with {userId}");
        var firmUsers = await GetUserList(nameof(IsUserValid));
        return firmUsers?.SingleOrDefault(x => x.Id == userId);
    }

    /// <summary>
    /// Collects every page into one list. Example: if the server answers with pages of 100, 100 and
    /// 50 records and sets NextPage on the first two, three requests are made and 250 records are
    /// returned. A page whose Data is null makes AddRange throw ArgumentNullException.
    /// </summary>
    private async Task<List<TModel>> GetMultipleDataPages<TResponse, TModel>(string endpoint)
        where TResponse : MultiplePagesResponseBase<TModel>
    {
        var result = new List<TModel>();
        var query = new Dictionary<string, string>
        {
            {"offset", "0"},
            {"limit", MaxSuralinkPageSize}
        };
        var response = await httpClient.GetAsync<TResponse>(endpoint, query);
        result.AddRange(response.Data);

        var nextPage = response.NextPage;
        while (nextPage != null)
        {
            // NextPage is used as the endpoint unchanged. SuraLinkHttpClient skips the version
            // segment when the path already starts with it, and skips the token when acs_tkn= is
            // already present.
            response = await httpClient.GetAsync<TResponse>(nextPage);
            result.AddRange(response.Data);
            nextPage = response.NextPage;
        }

        return result;
    }

    /// <summary>
    /// Shared by FindUserByEmail and IsUserValid; methodName only labels the log lines, so timings
    /// show under the caller's name.
    /// </summary>
    private async Task<List<FirmUser>> GetUserList(string methodName)
    {
        var sw = Stopwatch.StartNew();
        try
        {
            var firmUsers = await GetMultipleDataPages<FirmUsersResponse, FirmUser>("/firm/user");
            logger.Debug($"\"{methodName}\" took {sw.ElapsedMilliseconds}ms");
            return firmUsers;
        }
        catch (SuralinkApiException apiException)
        {
            logger.Error($"Suralink exception from task \"{methodName}\", responseCode {apiException.ResponseCode}, message \"{apiException.Message}\"");
            logger.Debug($"\"{methodName}\" took {sw.ElapsedMilliseconds}ms");
            throw;
        }
        catch (Exception exception)
        {
            logger.Error($"\"{methodName}\" throws {exception.GetType().Name} with \"{exception.Message}\" and {exception}");
            logger.Debug($"\"{methodName}\" took {sw.ElapsedMilliseconds}ms");
            throw;
        }
    }
}
