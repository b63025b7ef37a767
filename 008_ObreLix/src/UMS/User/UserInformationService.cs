/*
 * Sends and checks the signed-in user's display name through the user-info API client. Both
 * methods log and absorb exceptions, so network failures never reach the caller.
 */
using QualeZo.Models.SignIn;
using ObreLix.Services.Logging;
using ObreLix.UMS.ApiClient.UserInformationClient;
using ObreLix.UMS.Storage;
using System;
using System.Threading.Tasks;

namespace ObreLix.UMS.User;

public class UserInformationService : IUserInformationService
{
    private readonly IAuthStorage authStorage;
    private readonly IUserInfoClient userInfoClient;
    private readonly ILogger logger;

    public UserInformationService(IAuthStorage _authStorage, IUserInfoClient _userInfoClient, ILogger _logger)
    {
        authStorage = _authStorage;
        userInfoClient = _userInfoClient;
        logger = _logger;
    }

    public async Task UpdateUserInformationAsync(string fullName)
    {
        // A null or empty name is skipped without calling the API.
        if (string.IsNullOrEmpty(fullName))
        {
            return;
        }

        try
        {
            await userInfoClient.SendUserNameAsync(new UserName(fullName));
        }
        catch (Exception ex)
        {
            logger?.Log(new LogEntry(LoggingEventType.Error, "Failed to update user information", ex));
        }
    }

    public async Task<bool> UserInformationProvidedAsync()
    {
        // The stored access token is checked first, so a missing or invalid one returns false with
        // no network call.
        if (!authStorage.IsAccessTokenValid())
        {
            return false;
        }

        try
        {
            var userInfoResponse = await userInfoClient.GetUserInfoAsync();
            // A successful response still counts as not provided when UserInformation is null or
            // its Name is empty.
            return userInfoResponse.IsSuccess && !string.IsNullOrEmpty(userInfoResponse.UserInformation?.Name);
        }
        catch (Exception ex)
        {
            logger?.Log(new LogEntry(LoggingEventType.Error, "Failed to get user information", ex));
            return false;
        }
    }
}
