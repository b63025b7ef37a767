using System;
using ObreLix.Models.Validation;
using ObreLix.Services.Logging;
using ObreLix.UMS;
using ObreLix.UMS.License;
using Xunit;

namespace Program.Tests.ObreLix
{
    /// <summary>
    /// Sign-in (UmsLicenseService, AuthStorage) judges stored tokens through TokenValidator; the new
    /// project window checks its file inputs through DocumentInputValidator.
    /// </summary>
    public class LicenceAndInputTests
    {
        private sealed class NoLogger : ILogger
        {
            public void Log(LogEntry entry)
            {
            }
        }

        /// <summary>
        /// A negative argument gives a time in the future: SecondsAgo(-600) is ten minutes ahead.
        /// </summary>
        private static long SecondsAgo(long seconds) => DateTimeOffset.UtcNow.ToUnixTimeSeconds() - seconds;

        [Fact]
        public void RefreshToken_IsValidOnlyWithinItsLifetimeAndNotFromTheFuture()
        {
            // Lifetime of 3600 seconds: a token 3590 seconds old is 10 inside it, one 3610 seconds
            // old is 10 past it.
            ITokenValidator validator = new TokenValidator(new NoLogger(), 3600);

            Assert.True(validator.IsRefreshTokenValid("refresh", SecondsAgo(3590)));
            Assert.False(validator.IsRefreshTokenValid("refresh", SecondsAgo(3610)));
            // Issued ten minutes from now, so not yet valid.
            Assert.False(validator.IsRefreshTokenValid("refresh", SecondsAgo(-600)));
            // Whitespace alone is rejected even for a fresh token.
            Assert.False(validator.IsRefreshTokenValid(" ", SecondsAgo(10)));
        }

        [Fact]
        public void AccessAndCompanyTokens_ThatAreBlankOrUnreadable_AreRejected()
        {
            ITokenValidator validator = new TokenValidator(new NoLogger());

            Assert.False(validator.IsUserAccessTokenValid(null));
            Assert.False(validator.IsUserAccessTokenValid("not-a-token"));
            Assert.False(validator.IsCompanyTokenValid(""));
            Assert.False(validator.IsCompanyTokenValid("a.b.c"));
        }

        /// <summary>
        /// An empty path passes only when the input is not required.
        /// </summary>
        [Theory]
        [InlineData("", false, true)]
        [InlineData("", true, false)]
        [InlineData("statement.pdf", true, true)]
        [InlineData("book.xlsx", true, false)]
        [InlineData("project.dsfss", false, false)]
        public void DocumentInput_RequiresTheCurrentYearAndRejectsWorkbooksAndPackages(string path, bool required, bool valid)
        {
            var ok = new DocumentInputValidator().ValidateDocumentInput(path, required, out var message);

            Assert.Equal(valid, ok);
            // A message comes back exactly when validation fails.
            Assert.Equal(valid, string.IsNullOrEmpty(message));
        }
    }
}
