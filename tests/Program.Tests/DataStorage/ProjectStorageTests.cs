using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObreLix.Models.DataStorage;
using ObreLix.Models.DataStorage.Enums;
using Xunit;

namespace Program.Tests.DataStorage
{
    public class ProjectStorageTests
    {
        [Fact]
        public async Task Project_IsCreatedListedVersionedRenamedAndDeleted()
        {
            using var root = new StorageRoot();
            // The helper stores one version dated 20240305T140709.
            ProjectMetadata project = await root.CreateProjectAsync("Audit 2024");

            ProjectMetadata listed = Assert.Single(await root.Storage.GetProjectsMetadataAsync());
            Assert.Equal("Audit 2024", listed.Name);
            // The version file name is "Version_", then the date, then ".xml".
            Assert.Equal(new[] { "Version_20240305T140709.xml" }, listed.VersionFileNames);

            var version = Assert.Single(await root.Storage.GetVersionsAsync(project.Id, listed.VersionFileNames));
            Assert.Equal(OcrType.DocumentIntelligence, version.DocumentOcrType);
            Tickmark finding = Assert.Single(version.Findings);
            // The finding's decimal amount and its location survive the XML round trip.
            Assert.Equal(("Agreed to ledger", 1234.56m, 10f, "doc"), (finding.Text, finding.Amount, finding.TickmarkLocation.Left, finding.TickmarkLocation.DocumentId));

            await root.Storage.RenameProjectAsync(project.Id, "Audit 2024 final");
            Assert.Equal("Audit 2024 final", Assert.Single(await root.Storage.GetProjectsMetadataAsync()).Name);

            // VersionService removes a version by its name without ".xml", then drops it from the metadata.
            await root.Storage.RemoveVersionAsync(project.Id, "Version_20240305T140709");
            // isVersionCreation false drops this date from the project metadata.
            await root.Storage.UpdateProjectMetadata(project.Id, "20240305T140709", isVersionCreation: false);
            // A name whose file is gone gives an empty list rather than an exception.
            Assert.Empty(await root.Storage.GetVersionsAsync(project.Id, new List<string> { "Version_20240305T140709.xml" }));

            await root.Storage.RemoveProjectAsync(project.Id);
            Assert.False(Directory.Exists(root.Storage.GetPathToProject(project.Id)));
            Assert.Empty(await root.Storage.GetProjectsMetadataAsync());
        }

        [Fact]
        public async Task ProjectList_LeavesOutProjectsWithoutVersionOrWithCorruptMetadata()
        {
            using var root = new StorageRoot();
            ProjectMetadata kept = await root.CreateProjectAsync("Kept");
            ProjectMetadata corrupt = await root.CreateProjectAsync("Corrupt");
            var noVersion = new ProjectMetadata { Id = Guid.NewGuid().ToString(), Name = "Empty" };
            // A project with no saved version is created but not listed.
            await root.Storage.CreateProjectAsync(noVersion, new DocumentsMetadataCollection { ProjectId = noVersion.Id });
            string corruptFile = Path.Combine(root.Storage.GetPathToProject(corrupt.Id), "ProjectMetadata.xml");
            // Truncated XML makes the metadata unreadable.
            File.WriteAllText(corruptFile, "<ProjectMetadata><Id>");

            // Only the project with a version and readable metadata is listed.
            Assert.Equal(kept.Id, Assert.Single(await root.Storage.GetProjectsMetadataAsync()).Id);
            // Unreadable metadata gives null here, while renaming throws.
            Assert.Null(root.Storage.CheckMetadataFilesAndGetProjectMetadata(root.Storage.GetPathToProject(corrupt.Id)));
            await Assert.ThrowsAsync<InvalidOperationException>(() => root.Storage.RenameProjectAsync(corrupt.Id, "New"));
        }

        [Fact]
        public async Task MissingProjectFolder_IsReportedAndAnExistingIdIsNotOverwritten()
        {
            using var root = new StorageRoot();
            string missing = Guid.NewGuid().ToString();

            await Assert.ThrowsAsync<InvalidOperationException>(() => root.Storage.GetDocumentMetadataAsync(missing));
            var byPath = await Assert.ThrowsAsync<InvalidOperationException>(() => root.Storage.GetDocumentMetadataByPathAsync(Path.Combine(root.Root, missing)));
            var write = await Assert.ThrowsAsync<InvalidOperationException>(() => root.Storage.WriteProjectMetadata(new ProjectMetadata { Id = missing }));
            Assert.All(new[] { byPath.Message, write.Message }, message => Assert.Equal("The project folder does not exist.", message));
            // A collection naming no existing project is not saved; the result is false, not an
            // exception.
            Assert.False(await root.Storage.SaveDocumentMetadataAsync(new DocumentsMetadataCollection()));
            Assert.Null(root.Storage.CheckMetadataFilesAndGetProjectMetadata(Path.Combine(root.Root, missing)));

            ProjectMetadata project = await root.CreateProjectAsync("Once");
            // Creating under an Id that already exists throws and leaves the first project as it
            // was.
            await Assert.ThrowsAsync<InvalidOperationException>(() => root.Storage.CreateProjectAsync(new ProjectMetadata { Id = project.Id }, new DocumentsMetadataCollection { ProjectId = project.Id }));
            Assert.Equal("Once", Assert.Single(await root.Storage.GetProjectsMetadataAsync()).Name);
        }
    }
}
