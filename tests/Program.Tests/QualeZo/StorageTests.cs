using System.Linq;
using System.Threading;
using IxdeLia.Domain.Models;
using IxdeLia.Domain.Models.Documents;
using IxdeLia.Storage.Sheets;
using log4net;
using QualeZo.Services.Settings;
using QualeZo.Settings;
using QualeZo.Storage;
using Xunit;

namespace Program.Tests.QualeZoTests
{
    /// <summary>
    /// Two users of one workbook: what the first stores in the hidden sheets, the second reads when
    /// its storage activates.
    /// </summary>
    public sealed class StorageTests : System.IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(StorageTests));
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own workbook, shared
        /// only by that test's storages.
        /// </summary>
        private readonly InMemoryWorkbook workbook = new InMemoryWorkbook();
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        /// <summary>
        /// The 50 ms refresh period keeps the reads of the second user short.
        /// </summary>
        private SheetDataStorage<T> Storage<T>(string entity, string user) where T : IDao =>
            new SheetDataStorage<T>(workbook, Logger, entity, user, user, cancellation.Token, workbook, timerRefreshPeriodMilliseconds: 50);

        /// <summary>
        /// Every storage receives this token; cancelling it ends their work when the test ends.
        /// </summary>
        public void Dispose() => cancellation.Cancel();

        [Fact]
        public void DocumentGroups_AreNumberedAndReadByAnotherUser()
        {
            var first = new DocumentGroupStorage(Storage<DocumentGroupDao>("groups", "user-1"), Logger);
            first.Create("Audit");
            // Creating the same name twice gives the second group a number, "Audit 1", as the
            // expected list shows.
            first.Create("Audit");
            first.Create("Tax");

            var secondData = Storage<DocumentGroupDao>("groups", "user-2");
            var second = new DocumentGroupStorage(secondData, Logger);
            // The second user reads the sheets only once its storage is activated.
            secondData.TryActivate();

            // Sorting makes the check independent of read order. "Audit" sorts before "Audit 1",
            // which sorts before "Tax".
            Assert.Equal(new[] { "Audit", "Audit 1", "Tax" }, second.GetAll().Select(g => g.Name).OrderBy(n => n));
        }

        [Fact]
        public void WorkbookSettings_AreStoredAndReadByAnotherUser()
        {
            var first = new WorkbookSettings(Storage<SettingDao>("settings", "user-1"), new CodeToggles(), true, false, "", Logger);
            // Here storage is active before the value is written; the last test covers a value
            // written before activation.
            first.TryActivate();
            first.EmbedDocumentsInWorkbook = false;

            var secondData = Storage<SettingDao>("settings", "user-2");
            var second = new WorkbookSettings(secondData, new CodeToggles(), true, true, "", Logger);
            secondData.TryActivate();

            Assert.False(second.EmbedDocumentsInWorkbook);
            Assert.False(second.EnableTableSnipSuggestions);
            // The second user takes over the stored workbook id instead of making one of its own.
            Assert.Equal(first.WorkbookId, second.WorkbookId);
        }

        [Fact]
        public void MigratedProjectPath_SetBeforeStorageIsActive_IsReadByAnotherUser()
        {
            var first = new WorkbookSettings(Storage<SettingDao>("settings", "user-1"), new CodeToggles(), true, false, "", Logger);
            // The value is written before any TryActivate, and it must still reach the sheets for
            // the second user.
            first.MigratedPribevioProjectPath = @"C:\Projects\Audit 2024";

            var secondData = Storage<SettingDao>("settings", "user-2");
            var second = new WorkbookSettings(secondData, new CodeToggles(), true, false, "", Logger);
            secondData.TryActivate();

            Assert.Equal(@"C:\Projects\Audit 2024", second.MigratedPribevioProjectPath);
        }
    }
}
