// Stands in for Azure Computer Vision Read 3.x (v3.2, v3.2-preview.2, v3.1): POST .../read/analyze
// answers 202 with an Operation-Location to poll; the result holds the pages, lines and words read from
// the posted PDF or image.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Servers
{
    public static class VisionRead
    {
        private static readonly string[] Versions = { "v3.2", "v3.2-preview.2", "v3.1" };

        public static void MapVisionRead(this WebApplication app, string key)
        {
            var group = app.MapGroup("/vision/{version}/read").RequireSubscriptionKey(key);
            group.MapPost("/analyze", async (string version, HttpRequest request) =>
            {
                if (!Versions.Contains(version))
                {
                    return Results.NotFound(AzureCommon.Error("404", "Resource not found"));
                }
                byte[] data = await AzureCommon.ReadBody(request);
                if (!PageReader.IsImage(data) && !(data.Length > 4 && data[0] == '%' && data[1] == 'P'))
                {
                    return Results.BadRequest(AzureCommon.Error("InvalidImageFormat", "Input data is not a valid image or PDF."));
                }
                string id = AzureCommon.Start(() => Analyze(data, version));
                var location = $"{request.Scheme}://{request.Host}/vision/{version}/read/analyzeResults/{id}";
                request.HttpContext.Response.Headers["Operation-Location"] = location;
                return Results.StatusCode(202);
            });
            group.MapGet("/analyzeResults/{id}", (string version, string id) =>
                AzureCommon.Poll(id, "analyzeResult") is JsonObject state ? Results.Json(state) : Results.NotFound(AzureCommon.Error("404", "Operation not found")));
        }

        private static JsonObject Analyze(byte[] data, string version)
        {
            var readResults = new JsonArray();
            foreach (var page in PageReader.Read(data))
            {
                int decimals = page.Unit == "pixel" ? 0 : 4;
                var lines = new JsonArray();
                foreach (var line in page.Lines)
                {
                    var words = new JsonArray();
                    foreach (var word in line.Words)
                    {
                        words.Add(new JsonObject
                        {
                            ["boundingBox"] = AzureCommon.Polygon(word.Left, word.Top, word.Right, word.Bottom, decimals),
                            ["text"] = word.Text,
                            ["confidence"] = word.Confidence,
                        });
                    }
                    lines.Add(new JsonObject
                    {
                        ["boundingBox"] = AzureCommon.Polygon(line.Left, line.Top, line.Right, line.Bottom, decimals),
                        ["text"] = line.Text,
                        ["words"] = words,
                    });
                }
                // Each page's angle is 0 here; the service reports the measured skew of the text.
                readResults.Add(new JsonObject
                {
                    ["page"] = page.Number,
                    ["angle"] = 0,
                    ["width"] = page.Width,
                    ["height"] = page.Height,
                    ["unit"] = page.Unit,
                    ["lines"] = lines,
                });
            }
            return new JsonObject
            {
                ["version"] = version.Contains('-') ? version[1..] : version[1..] + ".0",
                ["readResults"] = readResults,
            };
        }
    }
}
