/*
 * Decides whether stored tokens are still usable. Access and company tokens are parsed into a
 * UmsLicense. Each must be unexpired and have its own licensing method enabled. Refresh tokens are
 * never parsed: only a non-blank value and the age of their issue time in Unix seconds are checked
 * against refreshTokenLifetime. Every failure returns false, and exceptions are logged rather than
 * thrown.
 */
using QualeZo.Services.License;
using ObreLix.Services.Logging;
using System;

namespace ObreLix.UMS.License
{
    public class TokenValidator : ITokenValidator
    {
        private readonly ILogger logger;
        /// <summary>
        /// Maximum refresh-token age in seconds, since it is compared with the difference of two
        /// Unix-second timestamps.
        /// </summary>
        private readonly long refreshTokenLifetime;

        public TokenValidator(ILogger _logger, long _refreshTokenLifetime = 604000)
        {
            logger = _logger;
            refreshTokenLifetime = _refreshTokenLifetime;
        }

        public bool IsUserAccessTokenValid(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return false;
            }

            try
            {
                // Any exception while building or querying the licence, including one from a
                // malformed token, reaches the catch below and yields false.
                var license = new UmsLicense(token);

                if (license.IsLicenseExpired())
                {
                    return false;
                }

                if (!license.UserLicensingMethodEnabled)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error while validating user access token", e));
                return false;
            }

            return true;
        }

        public bool IsCompanyTokenValid(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return false;
            }

            try
            {
                var license = new UmsLicense(token);

                if (license.IsLicenseExpired())
                {
                    return false;
                }

                if (!license.CompanyLicensingMethodEnabled)
                {
                    return false;
                }

            } catch (Exception e)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error while validating company access token", e));
                return false;
            }

            return true;
        }

        public bool IsRefreshTokenValid(string token, long issuedAt)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return false;
            }

            if (!TimestampInThePast(issuedAt))
            {
                return false; //issuedAt time cannot be in the future
            }

            var now = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
            // The comparison is strictly less than. With the default 604000, a token issued 603999
            // seconds ago is valid and one issued 604000 seconds ago is not.
            return now - issuedAt < refreshTokenLifetime;
        }

        private bool TimestampInThePast(long timestamp)
        {
            try
            {
                // FromUnixTimeSeconds throws for values outside the range DateTimeOffset supports.
                // That is caught here and treated as not in the past.
                return DateTimeOffset.FromUnixTimeSeconds(timestamp) < DateTimeOffset.UtcNow;
            }
            catch (Exception e)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error while validating timestamp", e));
                return false;
            }
        }
    }
}
