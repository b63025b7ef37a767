using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObreLix.Models.DataStorage;
using Xunit;

namespace Program.Tests.DataStorage
{
    public class LockAndZipTests
    {
        [Fact]
        public async Task ProjectLock_IsSeenByASecondServiceUntilItTimesOut()
        {
            using var root = new StorageRoot();
            // LockProject reports true once the lock file for the project is written.
            Assert.True(await root.Locks().LockProject("Alpha"));
            // A second service over the same settings sees the lock only through that file.
            ProjectLockService other = root.Locks();

            // Beta was never locked, so only Alpha reports true.
            Assert.Equal((true, false), (other.IsProjectLocked("Alpha"), await other.IsProjectLockedAsync("Beta")));

            // The lock file's write time is the heartbeat: 6 minutes old is stale for 5, not for 10.
            string lockFile = Path.Combine(root.Root, "Alpha.lock");
            File.SetLastWriteTimeUtc(lockFile, DateTime.UtcNow.AddMinutes(-6));
            // A 10-minute timeout still counts the 6-minute-old file as a live lock.
            Assert.True(root.Locks(timeoutMinutes: 10).IsProjectLocked("Alpha"));
            // A 5-minute timeout counts it as stale, and checking deletes the file.
            Assert.False(other.IsProjectLocked("Alpha"));
            Assert.False(File.Exists(lockFile));

            await other.LockProject("Alpha");
            // Unlocking works from a service other than the one that locked.
            Assert.True(await root.Locks().UnlockProject("Alpha"));
            Assert.False(other.IsProjectLocked("Alpha"));
        }

        [Fact]
        public async Task ProjectsWhoseNamesShareAPrefix_LockAndUnlockIndependently()
        {
            using var root = new StorageRoot();
            ProjectLockService locks = root.Locks();
            // The longer name is locked first, so a prefix match would wrongly report the shorter
            // one as locked.
            Assert.True(await locks.LockProject("Gamma 2024 final"));

            Assert.False(locks.IsProjectLocked("Gamma 2024"));
            Assert.True(await locks.LockProject("Gamma 2024"));
            // Unlocking "Gamma 2024" must leave "Gamma 2024 final" locked.
            Assert.True(await locks.UnlockProject("Gamma 2024"));
            Assert.Equal((false, true), (locks.IsProjectLocked("Gamma 2024"), locks.IsProjectLocked("Gamma 2024 final")));
        }

        [Fact]
        public async Task ProjectLock_IsNotKeptUnderTheDefaultRoot()
        {
            using var root = new StorageRoot();
            // With the default root in use, locking still reports true but writes no lock file.
            root.Settings.UseDefaultRootPath = true;

            Assert.True(await root.Locks().LockProject("Alpha"));
            Assert.False(root.Locks().IsProjectLocked("Alpha"));
            Assert.False(File.Exists(Path.Combine(root.Root, "Alpha.lock")));
        }

        [Fact]
        public async Task ExportedProject_IsImportedUnderANewIdBesideTheOriginal()
        {
            using var root = new StorageRoot();
            ProjectMetadata original = await root.CreateProjectAsync("Audit");
            string package = Path.Combine(root.Root, "Audit.dsfss");
            // ExportToZip returns true once the package is written.
            Assert.True(root.Zip.ExportToZip(root.Storage.GetPathToProject(original.Id), package));

            // The import steps of 008's ProjectListViewModel.ImportProject.
            string extracted = root.Zip.ImportFromZip(package, "Audit");
            ProjectMetadata imported = root.Storage.CheckMetadataFilesAndGetProjectMetadata(extracted);
            DocumentsMetadataCollection documents = await root.Storage.GetDocumentMetadataByPathAsync(extracted);
            // The original still holds this Id, so the import needs a new one.
            Assert.True(root.Zip.IsImportDirectoryExisting(imported.Id));
            imported.Id = Guid.NewGuid().ToString();
            documents.ProjectId = imported.Id;
            // The folder must be under the new Id before the saves below, which fail or throw when
            // the project folder is missing.
            string moved = await root.Zip.RenameFolder(extracted, imported.Id, false, false);
            await root.Storage.SaveDocumentMetadataAsync(documents);
            await root.Storage.WriteProjectMetadata(imported);

            Assert.Equal(root.Storage.GetPathToProject(imported.Id), moved);
            var projects = await root.Storage.GetProjectsMetadataAsync();
            Assert.Equal(new[] { original.Id, imported.Id }.OrderBy(id => id), projects.Select(p => p.Id).OrderBy(id => id));
            // Names are not made unique; both projects keep "Audit".
            Assert.All(projects, p => Assert.Equal("Audit", p.Name));
            // The stored version travels in the package and is readable after the move.
            Assert.Single(await root.Storage.GetVersionsAsync(imported.Id, imported.VersionFileNames));
        }

        [Fact]
        public void FilesThatAreNotProjects_AreNotImported()
        {
            using var root = new StorageRoot();
            string text = Path.Combine(root.Root, "notes.dsfss");
            File.WriteAllText(text, "not a zip");
            string folder = Directory.CreateDirectory(Path.Combine(root.Root, "loose")).FullName;
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            string zip = Path.Combine(root.Root, "loose.dsfss");

            // A file that is not a zip gives an empty path rather than an exception.
            Assert.Equal(string.Empty, root.Zip.ImportFromZip(text, "notes"));
            Assert.True(root.Zip.ExportToZip(folder, zip));
            // A zip without project metadata extracts, but the metadata check returns null.
            Assert.Null(root.Storage.CheckMetadataFilesAndGetProjectMetadata(root.Zip.ImportFromZip(zip, "loose-import")));
            // Importing the same package under the same name again gives an empty path.
            Assert.Equal(string.Empty, root.Zip.ImportFromZip(zip, "loose-import"));
            // Exporting a folder that does not exist returns false.
            Assert.False(root.Zip.ExportToZip(Path.Combine(root.Root, "missing"), zip));
        }
    }
}
