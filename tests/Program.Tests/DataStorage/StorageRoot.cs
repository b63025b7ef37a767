using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using ObreLix.Models.DataStorage;
using ObreLix.Models.DataStorage.Enums;
using Version = ObreLix.Models.DataStorage.Version;

namespace Program.Tests.DataStorage
{
    /// <summary>
    /// 016's services wired as 008's AppHostProvider registers them, on a temp storage root.
    /// </summary>
    internal sealed class StorageRoot : IDisposable
    {
        /// <summary>
        /// Each instance gets its own temp folder, so tests share no files; Dispose deletes it.
        /// </summary>
        internal readonly string Root = Path.Combine(Path.GetTempPath(), "ds-" + Guid.NewGuid().ToString("N"));
        internal readonly FileStorageSettings Settings = new FileStorageSettings(null, false);
        internal readonly PribevioDataStorage Storage;
        internal readonly ZipService Zip;

        internal StorageRoot()
        {
            Settings.SetRootPath(Root, false);
            // Both storages and the zip service share one Settings, so they all work under Root.
            Storage = new PribevioDataStorage(new PribevioXmlFileStorage(Settings), new BinaryDataStorage(Settings));
            Zip = new ZipService(Settings);
        }

        /// <summary>
        /// Each call builds a new service; the timeout is in minutes, 5 unless given.
        /// </summary>
        internal ProjectLockService Locks(int timeoutMinutes = 5)
        {
            return new ProjectLockService(Settings, Options.Create(new ProjectLockSettings { LockTimeout = timeoutMinutes }));
        }

        /// <summary>Creates a project and stores one version in it, as ProjectService does on save.</summary>
        internal async Task<ProjectMetadata> CreateProjectAsync(string name, string versionDate = "20240305T140709")
        {
            var project = new ProjectMetadata { Id = Guid.NewGuid().ToString(), Name = name, Created = DateTime.Now };
            // The document list starts empty but not null.
            await Storage.CreateProjectAsync(project, new DocumentsMetadataCollection { ProjectId = project.Id, DocumentsMetadata = new List<DocumentMetadata>() });
            await Storage.SaveVersionAsync(project.Id, new Version
            {
                DateCreated = versionDate,
                CurrentYearDocumentGuid = Guid.NewGuid().ToString(),
                DocumentOcrType = OcrType.DocumentIntelligence,
                Findings = new List<Tickmark> { new Tickmark { Text = "Agreed to ledger", Amount = 1234.56m, PageNumber = 2, TickmarkLocation = new ReviewItemLocation { Left = 10, Top = 20, DocumentId = "doc" } } },
            });
            // Without this step the project has no version in its metadata and is left out of the
            // project list.
            await Storage.UpdateProjectMetadata(project.Id, versionDate, isVersionCreation: true);
            return project;
        }

        public void Dispose()
        {
            // Nothing may have been written under Root, and Directory.Delete throws for a missing
            // folder.
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
        }
    }
}
