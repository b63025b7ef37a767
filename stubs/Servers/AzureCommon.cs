// Shared by the Azure stand-ins (Computer Vision Read/OCR, Document Intelligence): the subscription-key
// check, the store of long-running analyze operations and the body reading.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Routing;

namespace Servers
{
    public static class AzureCommon
    {
        private static readonly ConcurrentDictionary<string, (DateTimeOffset Created, Task<JsonObject> Work)> Operations = new();

        /// <summary>
        /// Answers 401 (reason phrase PermissionDenied) unless Ocp-Apim-Subscription-Key is the server's key.
        /// </summary>
        public static RouteGroupBuilder RequireSubscriptionKey(this RouteGroupBuilder group, string key)
        {
            group.AddEndpointFilter(async (context, next) =>
            {
                if (context.HttpContext.Request.Headers["Ocp-Apim-Subscription-Key"] == key)
                {
                    return await next(context);
                }
                context.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = "PermissionDenied";
                return Results.Json(Error("401", "Access denied due to invalid subscription key or wrong API endpoint."), statusCode: 401);
            });
            return group;
        }

        public static JsonObject Error(string code, string message) =>
            new() { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } };

        public static async Task<byte[]> ReadBody(HttpRequest request)
        {
            using var memory = new MemoryStream();
            await request.Body.CopyToAsync(memory);
            return memory.ToArray();
        }

        /// <summary>
        /// Starts the analysis in the background and returns the operation id to poll.
        /// </summary>
        public static string Start(Func<JsonObject> analyze)
        {
            string id = Guid.NewGuid().ToString();
            Operations[id] = (DateTimeOffset.UtcNow, Task.Run(analyze));
            return id;
        }

        /// <summary>
        /// The polled state: notStarted/running, succeeded with the result under resultName, or failed
        /// with the error. Null for an unknown id.
        /// </summary>
        public static JsonObject Poll(string id, string resultName)
        {
            if (!Operations.TryGetValue(id, out var operation))
            {
                return null;
            }
            var state = new JsonObject
            {
                ["status"] = !operation.Work.IsCompleted ? "running" : operation.Work.IsCompletedSuccessfully ? "succeeded" : "failed",
                ["createdDateTime"] = operation.Created.ToString("o"),
                ["lastUpdatedDateTime"] = DateTimeOffset.UtcNow.ToString("o"),
            };
            if (operation.Work.IsCompletedSuccessfully)
            {
                state[resultName] = operation.Work.Result.DeepClone();
            }
            else if (operation.Work.IsFaulted)
            {
                var cause = operation.Work.Exception.GetBaseException();
                string code = cause is FormatException ? "InvalidContent" : "InternalServerError";
                state["errorCode"] = code;
                state["error"] = new JsonObject { ["code"] = code, ["message"] = cause.Message };
            }
            return state;
        }

        /// <summary>
        /// The four corners, clockwise from top left, as a flat x,y array.
        /// </summary>
        public static JsonArray Polygon(double left, double top, double right, double bottom, int decimals = 4)
        {
            double[] values = { left, top, right, top, right, bottom, left, bottom };
            var polygon = new JsonArray();
            foreach (double value in values)
            {
                polygon.Add(Math.Round(value, decimals));
            }
            return polygon;
        }
    }
}
