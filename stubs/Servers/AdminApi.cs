// Stands in for the product's admin API (Urls.ApiBaseUrl): licence tokens are always refused, metrics and
// learning tracks are accepted when they are JSON (metrics are kept in memory, readable with GET for tests),
// templates and learning items are served from the data folder (<data>/templates/<name>.*, <data>/learning/items.json).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Servers
{
    public static class AdminApi
    {
        private static readonly ConcurrentQueue<string> Metrics = new();

        public static void MapAdminApi(this WebApplication app, string dataFolder)
        {
            // 200 with status 1 and a message: the refusal both the licence client (status 1 or 2) and
            // IxdeLiaApiService.TestLicense (a non-empty message) read.
            app.MapPost("/license/api/tokens/new", () =>
                Results.Json(new { status = 1, message = "Licence requests are refused by the stand-in server." }));
            app.MapGet("/license/api/health", () => Results.Ok());
            app.MapPost("/metrics/api/metrics", async (HttpRequest request) => await Keep(request, Metrics));
            app.MapGet("/metrics/api/metrics", () => Results.Content("[" + string.Join(",", Metrics) + "]", "application/json"));
            app.MapPost("/learning/api/track", async (HttpRequest request) => await Keep(request, null));
            app.MapGet("/learning/api/items", () => Serve(Path.Combine(dataFolder, "learning"), "items"));
            app.MapGet("/templates/api/{name}", (string name) => Serve(Path.Combine(dataFolder, "templates"), name));
        }

        /// <summary>
        /// Accepts a JSON body (kept in the store when one is given); anything else is a 400.
        /// </summary>
        private static async Task<IResult> Keep(HttpRequest request, ConcurrentQueue<string> store)
        {
            string body = await new StreamReader(request.Body).ReadToEndAsync();
            try
            {
                System.Text.Json.JsonDocument.Parse(body).Dispose();
            }
            catch (System.Text.Json.JsonException)
            {
                return Results.BadRequest(new { message = "The body is not JSON." });
            }
            store?.Enqueue(body);
            return Results.Ok(new { received = true });
        }

        private static IResult Serve(string folder, string name)
        {
            if (name.Any(c => !char.IsLetterOrDigit(c) && c != '-' && c != '_' && c != '.') || !Directory.Exists(folder))
            {
                return Results.NotFound();
            }
            string file = Directory.GetFiles(folder, name + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            if (file == null)
            {
                return Results.NotFound();
            }
            string type = Path.GetExtension(file).ToLowerInvariant() switch { ".json" => "application/json", ".xml" => "application/xml", _ => "text/plain" };
            return Results.Text(File.ReadAllText(file), type);
        }
    }
}
