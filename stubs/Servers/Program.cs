// The local stand-in server for the outside services the program calls (Azure OCR and Document
// Intelligence, the admin API, the sign-in server), bound to 127.0.0.1. Start it with
// dotnet run --project stubs/Servers -- --urls https://127.0.0.1:5443 --key testkey --data <folder> [--cert <pfx>]
// The certificate comes from setup-cert.sh (default ~/.stub-servers/localhost.pfx).
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Servers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            string key = builder.Configuration["key"];
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Start the server with --key <subscription key>.");
            }
            string data = builder.Configuration["data"] ?? Directory.GetCurrentDirectory();
            string cert = builder.Configuration["cert"]
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".stub-servers", "localhost.pfx");
            if (builder.Configuration["urls"] == null)
            {
                builder.WebHost.UseUrls("https://127.0.0.1:5443");
            }
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https =>
            {
                if (File.Exists(cert))
                {
                    https.ServerCertificate = X509CertificateLoader.LoadPkcs12FromFile(cert, null);
                }
            }));

            var app = builder.Build();
            app.MapVisionRead(key);
            app.MapVisionOcr(key);
            app.MapDocumentIntelligence(key);
            app.MapAdminApi(data);
            app.MapSignIn();
            app.MapSuraLink(Path.Combine(data, "suralink"), key);
            app.Run();
        }
    }
}
