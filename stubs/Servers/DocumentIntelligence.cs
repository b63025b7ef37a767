// Stands in for Azure Document Intelligence (Form Recognizer) 2023-07-31:
// POST /formrecognizer/documentModels/{model}:analyze answers 202 with an Operation-Location to poll.
// Every model gives pages (words, lines, spans); all but prebuilt-read add tables, key-value pairs, and
// the document models (invoice, receipt, ...) a document whose fields are the key-value pairs found.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Servers
{
    public static class DocumentIntelligence
    {
        private const string ApiVersion = "2023-07-31";

        public static void MapDocumentIntelligence(this WebApplication app, string key)
        {
            var group = app.MapGroup("/formrecognizer/documentModels").RequireSubscriptionKey(key);
            group.MapPost("/{modelAction}", async (string modelAction, HttpRequest request) =>
            {
                if (!modelAction.EndsWith(":analyze") || request.Query["api-version"] != ApiVersion)
                {
                    return Results.NotFound(AzureCommon.Error("404", "Resource not found"));
                }
                string model = modelAction[..^":analyze".Length];
                // Only prebuilt models exist here; the service also analyzes with custom models
                // built on the resource.
                if (!model.StartsWith("prebuilt-"))
                {
                    return Results.NotFound(AzureCommon.Error("ModelNotFound", $"The requested model '{model}' was not found."));
                }
                byte[] data = await AzureCommon.ReadBody(request);
                if (!PageReader.IsImage(data) && !(data.Length > 4 && data[0] == '%' && data[1] == 'P'))
                {
                    return Results.BadRequest(AzureCommon.Error("InvalidRequest", "Invalid request: the content is not a supported document."));
                }
                string id = AzureCommon.Start(() => Analyze(data, model));
                request.HttpContext.Response.Headers["Operation-Location"] =
                    $"{request.Scheme}://{request.Host}/formrecognizer/documentModels/{model}/analyzeResults/{id}?api-version={ApiVersion}";
                return Results.StatusCode(202);
            });
            group.MapGet("/{model}/analyzeResults/{id}", (string model, string id) =>
                AzureCommon.Poll(id, "analyzeResult") is JsonObject state ? Results.Json(state) : Results.NotFound(AzureCommon.Error("NotFound", "Operation not found")));
        }

        private static JsonObject Analyze(byte[] data, string model)
        {
            var pages = PageReader.Read(data);
            var content = new StringBuilder();
            var wordSpans = new Dictionary<OcrWord, (int Offset, int Length)>(ReferenceEqualityComparer.Instance);
            var pageNodes = new JsonArray();
            foreach (var page in pages)
            {
                int pageStart = content.Length;
                var words = new JsonArray();
                var lines = new JsonArray();
                foreach (var line in page.Lines)
                {
                    foreach (var word in line.Words)
                    {
                        wordSpans[word] = (content.Length, word.Text.Length);
                        content.Append(word.Text).Append(ReferenceEquals(word, line.Words[^1]) ? "\n" : " ");
                        words.Add(new JsonObject
                        {
                            ["content"] = word.Text,
                            ["polygon"] = AzureCommon.Polygon(word.Left, word.Top, word.Right, word.Bottom),
                            ["confidence"] = word.Confidence,
                            ["span"] = Span(wordSpans[word]),
                        });
                    }
                    lines.Add(Element(line.Words, page, wordSpans, regions: false));
                }
                // Every page is reported with angle 0 here; the service gives each page's measured
                // rotation.
                pageNodes.Add(new JsonObject
                {
                    ["pageNumber"] = page.Number,
                    ["angle"] = 0,
                    ["width"] = page.Width,
                    ["height"] = page.Height,
                    ["unit"] = page.Unit,
                    ["words"] = words,
                    ["lines"] = lines,
                    ["spans"] = new JsonArray { Span((pageStart, content.Length - pageStart)) },
                });
            }
            var result = new JsonObject
            {
                ["apiVersion"] = ApiVersion,
                ["modelId"] = model,
                ["stringIndexType"] = "utf16CodeUnit",
                ["content"] = content.ToString(),
                ["pages"] = pageNodes,
            };
            if (model == "prebuilt-read")
            {
                return result;
            }
            var tables = new JsonArray();
            var pairs = new JsonArray();
            var fields = new JsonObject();
            foreach (var page in pages)
            {
                foreach (var table in PageReader.FindTables(page))
                {
                    var cells = new JsonArray();
                    for (int row = 0; row < table.Rows.Count; row++)
                    {
                        for (int column = 0; column < table.Rows[row].Count; column++)
                        {
                            var cell = Element(table.Rows[row][column].Words, page, wordSpans, regions: true);
                            // The first row is always marked as the column header here; the
                            // service decides header cells from the page.
                            cell["kind"] = row == 0 ? "columnHeader" : "content";
                            cell["rowIndex"] = row;
                            cell["columnIndex"] = column;
                            cells.Add(cell);
                        }
                    }
                    var all = table.Rows.SelectMany(r => r).SelectMany(l => l.Words).ToList();
                    var node = Element(all, page, wordSpans, regions: true);
                    node.Remove("content");
                    node["rowCount"] = table.Rows.Count;
                    node["columnCount"] = table.Rows[0].Count;
                    node["cells"] = cells;
                    tables.Add(node);
                }
                foreach (var (key, value) in PageReader.FindKeyValues(page))
                {
                    pairs.Add(new JsonObject
                    {
                        ["key"] = Element(key.Words, page, wordSpans, regions: true),
                        ["value"] = Element(value.Words, page, wordSpans, regions: true),
                        ["confidence"] = value.Words.Min(w => w.Confidence),
                    });
                    // Field names come from the key's label and every field is a string here; the
                    // service's prebuilt document models give a fixed set of typed fields for each
                    // document type.
                    string name = FieldName(key.Text);
                    if (name.Length > 0 && !fields.ContainsKey(name))
                    {
                        var field = Element(value.Words, page, wordSpans, regions: true);
                        field["type"] = "string";
                        field["valueString"] = value.Text;
                        field["confidence"] = value.Words.Min(w => w.Confidence);
                        fields[name] = field;
                    }
                }
            }
            result["tables"] = tables;
            result["keyValuePairs"] = pairs;
            if (model != "prebuilt-layout" && model != "prebuilt-document")
            {
                result["documents"] = new JsonArray
                {
                    new JsonObject
                    {
                        ["docType"] = model["prebuilt-".Length..],
                        ["boundingRegions"] = new JsonArray(pages.Select(p => (JsonNode)Region(p.Number, 0, 0, p.Width, p.Height)).ToArray()),
                        ["fields"] = fields,
                        ["confidence"] = pages.SelectMany(p => p.Lines).SelectMany(l => l.Words).Select(w => w.Confidence).DefaultIfEmpty(0).Min(),
                        ["spans"] = new JsonArray { Span((0, content.Length)) },
                    },
                };
            }
            return result;
        }

        /// <summary>
        /// Content, spans and polygon (or bounding regions) of a run of words of one line.
        /// </summary>
        private static JsonObject Element(List<OcrWord> words, OcrPage page, Dictionary<OcrWord, (int Offset, int Length)> spans, bool regions)
        {
            var node = new JsonObject { ["content"] = string.Join(" ", words.Select(w => w.Text)) };
            double left = words.Min(w => w.Left), top = words.Min(w => w.Top), right = words.Max(w => w.Right), bottom = words.Max(w => w.Bottom);
            if (regions)
            {
                node["boundingRegions"] = new JsonArray { Region(page.Number, left, top, right, bottom) };
            }
            else
            {
                node["polygon"] = AzureCommon.Polygon(left, top, right, bottom);
            }
            var runs = new JsonArray();
            (int Offset, int Length)? run = null;
            foreach (var span in words.Select(w => spans[w]).OrderBy(s => s.Offset))
            {
                if (run is { } r && r.Offset + r.Length + 1 >= span.Offset)
                {
                    run = (r.Offset, span.Offset + span.Length - r.Offset);
                    continue;
                }
                if (run != null)
                {
                    runs.Add(Span(run.Value));
                }
                run = span;
            }
            runs.Add(Span(run.Value));
            node["spans"] = runs;
            return node;
        }

        private static JsonObject Region(int pageNumber, double left, double top, double right, double bottom) =>
            new() { ["pageNumber"] = pageNumber, ["polygon"] = AzureCommon.Polygon(left, top, right, bottom) };

        private static JsonObject Span((int Offset, int Length) span) => new() { ["offset"] = span.Offset, ["length"] = span.Length };

        /// <summary>
        /// "Invoice number:" gives "InvoiceNumber".
        /// </summary>
        private static string FieldName(string label) =>
            string.Concat(label.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(w => new string(w.Where(char.IsLetterOrDigit).ToArray()))
                .Where(w => w.Length > 0)
                .Select(w => char.ToUpper(w[0], CultureInfo.InvariantCulture) + w[1..]));
    }
}
