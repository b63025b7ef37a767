using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using IxdeLia.SuralinkIntegration.Services;
using IxdeLia.SuralinkIntegration.Services.Interfaces;
using log4net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Servers;
using Xunit;

namespace Program.Tests.Suralink
{
    /// <summary>
    /// Hosts the stand-in SuraLink endpoints in-process on 127.0.0.1 over a data folder written here:
    /// an admin and a user, three engagements (the user may see one), 30 files of engagement 10 and
    /// the content of file 1000 only.
    /// </summary>
    public sealed class SuraLinkServerFixture : IAsyncLifetime
    {
        public const string Token = "suralink-test-token";

        /// <summary>
        /// A fresh folder per fixture instance, so runs never share data files; it is deleted in
        /// DisposeAsync.
        /// </summary>
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "suralink-" + Guid.NewGuid().ToString("N"));

        private WebApplication app;

        public string BaseAddress { get; private set; }

        public async Task InitializeAsync()
        {
            Write("users.json", new object[] { new { Id = 1, Email = "ada@firm.com", Role = "Admin" }, new { Id = 2, Email = "bob@firm.com", Role = "User" } });
            // Each tuple is (id, name, client id): Gamma and Beta belong to Acme (100) and Alpha
            // to Globex (101).
            Write("engagements.json", new[] { (10, "Gamma", 100), (11, "Alpha", 101), (12, "Beta", 100) }.Select(e => new { Id = e.Item1, Name = e.Item2, ClientId = e.Item3, State = 1 }));
            Write("clients.json", new[] { new { Id = 100, OrganizationName = "Acme" }, new { Id = 101, OrganizationName = "Globex" } });
            // User 2 may only see engagement 10. Engagement 11 lists user 3, who is not in
            // users.json, and engagement 12 has no access file.
            Write("access/10.json", new[] { new { UserId = 2 } });
            Write("access/11.json", new[] { new { UserId = 3 } });
            // Ids 1000 to 1029, named doc00 to doc29, all under request 7.
            Write("files/10.json", Enumerable.Range(0, 30).Select(i => new { Id = 1000 + i, RequestId = 7, FileName = $"doc{i:00}", FileType = "pdf", FileSize = 2048 }));
            Directory.CreateDirectory(Path.Combine(dataFolder, "content"));
            // Only file 1000 has content, so downloading any other file id fails.
            File.WriteAllBytes(Path.Combine(dataFolder, "content", "1000"), new byte[] { 1, 2, 3 });

            var builder = WebApplication.CreateBuilder();
            // Port 0 lets the OS pick a free port. The address actually bound is read back from
            // app.Urls after start.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            builder.Logging.ClearProviders();
            app = builder.Build();
            app.MapSuraLink(dataFolder, Token);
            await app.StartAsync();
            // app.Urls holds the bound port only once StartAsync has finished.
            BaseAddress = app.Urls.First() + "/suralink";
        }

        public async Task DisposeAsync()
        {
            await app.DisposeAsync();
            // The app is disposed first, so no endpoint is still reading the folder when it is
            // deleted.
            Directory.Delete(dataFolder, true);
        }

        private void Write(string name, object value)
        {
            var path = Path.Combine(dataFolder, name);
            // Creates the access and files subfolders for the nested names.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(value));
        }
    }

    /// <summary>
    /// The host's side: its key, its signed-in user's e-mail and the base-address setting.
    /// </summary>
    public sealed class TestHost : ISuralinkDependencyProvider, ISuralinkApiKeyManager, ISuralinkUserManager
    {
        private readonly string apiKey;
        private readonly string email;

        public TestHost(string baseAddress, string apiKey, string email)
        {
            ApiBaseAddress = baseAddress;
            this.apiKey = apiKey;
            this.email = email;
        }

        public ILog Logger { get; } = LogManager.GetLogger(typeof(TestHost));

        /// <summary>
        /// This one object serves as the key manager and the user manager alike.
        /// </summary>
        public ISuralinkApiKeyManager ApiKeyManager => this;

        public ISuralinkUserManager UserManager => this;

        public string ApiBaseAddress { get; }

        public Task<string> GetApiKey() => Task.FromResult(apiKey);

        public string GetEmail() => email;

        public Task SignOut() => Task.CompletedTask;
    }

    /// <summary>
    /// Records where the view models navigate instead of switching a window's content.
    /// </summary>
    public sealed class RecordingNavigation : INavigationService, ISuraLinkViewModel
    {
        public List<string> Targets { get; } = new();

        public bool Closed { get; private set; }

        public string WindowTitle { get; set; }

        public Task Navigate<T>() where T : CommunityToolkit.Mvvm.ComponentModel.ObservableObject, IViewModel
        {
            // Only the type name is kept, so tests compare against nameof.
            Targets.Add(typeof(T).Name);
            return Task.CompletedTask;
        }

        public void Close() => Closed = true;
    }
}
