// Stands in for Azure Computer Vision OCR 2.0 (POST /vision/v2.0/ocr): reads a posted image and answers
// at once with regions, lines and words, boxes given as "left,top,width,height" in pixels.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Servers
{
    public static class VisionOcr
    {
        public static void MapVisionOcr(this WebApplication app, string key)
        {
            app.MapGroup("/vision/v2.0").RequireSubscriptionKey(key).MapPost("/ocr", async (HttpRequest request) =>
            {
                byte[] data = await AzureCommon.ReadBody(request);
                if (!PageReader.IsImage(data))
                {
                    return Results.BadRequest(new JsonObject { ["code"] = "InvalidImageFormat", ["message"] = "Input data is not a valid image." });
                }
                var page = PageReader.Read(data)[0];
                var lines = new JsonArray();
                foreach (var line in page.Lines)
                {
                    var words = new JsonArray();
                    line.Words.ForEach(w => words.Add(new JsonObject { ["boundingBox"] = Box(w.Left, w.Top, w.Right, w.Bottom), ["text"] = w.Text }));
                    lines.Add(new JsonObject { ["boundingBox"] = Box(line.Left, line.Top, line.Right, line.Bottom), ["words"] = words });
                }
                var regions = new JsonArray();
                if (page.Lines.Count > 0)
                {
                    regions.Add(new JsonObject
                    {
                        ["boundingBox"] = Box(page.Lines.Min(l => l.Left), page.Lines.Min(l => l.Top), page.Lines.Max(l => l.Right), page.Lines.Max(l => l.Bottom)),
                        ["lines"] = lines,
                    });
                }
                string language = request.Query["language"];
                // An unset or "unk" language becomes "en" and the angle and orientation are fixed
                // here; the service detects all three from the image.
                return Results.Json(new JsonObject
                {
                    ["language"] = string.IsNullOrEmpty(language) || language == "unk" ? "en" : language,
                    ["textAngle"] = 0.0,
                    ["orientation"] = "Up",
                    ["regions"] = regions,
                });
            });
        }

        private static string Box(double left, double top, double right, double bottom) =>
            string.Join(",", new[] { left, top, right - left, bottom - top }.Select(v => ((int)Math.Round(v)).ToString(CultureInfo.InvariantCulture)));
    }
}
