// Stands in for the SuraLink REST API (https://api.suralink.com/v1) that part 018 calls, under /suralink/v1,
// answering from a folder: users.json, engagements.json, clients.json (arrays), access/<engagementId>.json,
// files/<engagementId>.json (file lists) and content/<fileId> (the bytes a download returns). The access token
// travels as the acs_tkn query value and must equal the server's key; lists are paged with offset/limit and NextPage.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public static class SuraLinkApi
    {
        /// <summary>
        /// The largest page sent, whatever limit is asked for, so clients must follow NextPage.
        /// </summary>
        public const int PageSize = 25;

        public static void MapSuraLink(this WebApplication app, string dataFolder, string token)
        {
            var api = app.MapGroup("/suralink/v1");
            api.AddEndpointFilter(async (context, next) => !string.IsNullOrEmpty(token) && context.HttpContext.Request.Query["acs_tkn"] == token
                ? await next(context)
                : Results.Json(new { message = "Invalid access token." }, statusCode: 401));
            api.MapGet("/firm/user", (HttpRequest request) => Page(request, Read(dataFolder, "users.json"), "/v1/firm/user", token));
            api.MapGet("/engagements", (HttpRequest request) => Page(request, Read(dataFolder, "engagements.json"), "/v1/engagements", token));
            api.MapGet("/engagements/{id:int}/access", (int id) => Results.Text(Read(dataFolder, $"access/{id}.json").ToJsonString(), "application/json"));
            api.MapGet("/clients/{id:int}", (int id) => Results.Text(
                new JsonArray(Read(dataFolder, "clients.json").Where(c => (int)c["Id"] == id).Select(c => c.DeepClone()).ToArray()).ToJsonString(), "application/json"));
            api.MapGet("/files/engagement/{id:int}", (int id, HttpRequest request) =>
                Page(request, Read(dataFolder, $"files/{id}.json"), $"/v1/files/engagement/{id}", token));
            api.MapGet("/files/engagement", (int fileId, int requestId, int auditId) =>
            {
                // The file must be listed in the engagement under that request, and its content must exist.
                var content = Path.Combine(dataFolder, "content", fileId.ToString());
                bool listed = Read(dataFolder, $"files/{auditId}.json").Any(f => (int)f["Id"] == fileId && (int)f["RequestId"] == requestId);
                return listed && File.Exists(content)
                    ? Results.Bytes(File.ReadAllBytes(content), "application/octet-stream")
                    : Results.NotFound(new { message = $"File {fileId} was not found." });
            });
        }

        /// <summary>
        /// The JSON array in the file, with property names matched case-insensitively; a missing file is empty.
        /// </summary>
        private static JsonArray Read(string dataFolder, string name)
        {
            var path = Path.Combine(dataFolder, name);
            return File.Exists(path)
                ? JsonNode.Parse(File.ReadAllText(path), new JsonNodeOptions { PropertyNameCaseInsensitive = true }).AsArray()
                : new JsonArray();
        }

        /// <summary>
        /// One page as {Data, NextPage}; NextPage carries the path under /v1, the next offset and the token.
        /// </summary>
        private static IResult Page(HttpRequest request, JsonArray items, string path, string token)
        {
            int offset = int.TryParse(request.Query["offset"], out var o) ? Math.Max(o, 0) : 0;
            int limit = int.TryParse(request.Query["limit"], out var l) && l > 0 ? Math.Min(l, PageSize) : PageSize;
            var data = new JsonArray(items.Skip(offset).Take(limit).Select(i => i.DeepClone()).ToArray());
            string next = offset + limit < items.Count
                ? $"{path}?offset={offset + limit}&limit={limit}&acs_tkn={Uri.EscapeDataString(token)}"
                : null;
            return Results.Text(new JsonObject { ["Data"] = data, ["NextPage"] = next }.ToJsonString(), "application/json");
        }
    }
}
