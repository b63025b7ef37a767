// Stands in for the UMS sign-in server (OAuth 2: /authorize, /token, /userinfo under /identity/oauth2,
// the default UmsApiUrl layout). It signs nobody in: no code, no token, no user info is ever issued.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Servers
{
    public static class SignIn
    {
        public static void MapSignIn(this WebApplication app)
        {
            var group = app.MapGroup("/identity/oauth2");
            group.MapGet("/authorize", () => Results.Content(
                "<html><body><h1>Sign-in is not available</h1><p>This stand-in server signs nobody in.</p></body></html>", "text/html", statusCode: 403));
            group.MapPost("/token", () => Results.Json(
                new { error = "invalid_grant", error_description = "This stand-in server issues no tokens." }, statusCode: 400));
            group.MapMethods("/userinfo", new[] { "GET", "PATCH" }, (HttpContext context) =>
            {
                context.Response.Headers.WWWAuthenticate = "Bearer error=\"invalid_token\"";
                return Results.Unauthorized();
            });
        }
    }
}
