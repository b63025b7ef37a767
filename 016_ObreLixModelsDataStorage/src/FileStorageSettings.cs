/*
 * Works out where project files live on disk and keeps that choice in one place. ProjectPath is
 * resolved on the first read and cached from then on. It comes from isolated storage, falling back
 * to the default folder under ApplicationData, unless UseDefaultRootPath is set or no storage was
 * supplied. ProjectDataPath can point to a temp folder instead. SetRootPath replaces the cached
 * value and can also persist it.
 */
using ObreLix.Models.DataStorage.Interfaces;
using System;
using System.Linq;
using QualeZo.Services.IsolatedStorage;
using System.IO;

namespace ObreLix.Models.DataStorage
{
    public class FileStorageSettings : IFileStorageSettings
    {
        //The key to store in isolated storage
        private const string rootPathKey = "fileStorageRootPath";
        /// <summary>
        /// These two fields can only be set through the two-argument constructor. The parameterless
        /// constructor leaves no storage and no temp redirect, so ProjectPath always resolves to
        /// defaultRootPath.
        /// </summary>
        private readonly bool useLocalTemporaryFolder = false;
        private readonly IIsolatedStorage isolatedStorage = null;
        //Default Path Location
        private string defaultRootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IxdeLia", "pribevio");
        //Temp path
        private readonly string tempDataFolderPath = Path.Combine(Path.GetTempPath(), "dcb19a14f96d4ff48857c8ab3e4236a2");

        private string projectPath;

        public bool UseDefaultRootPath { get; set; }

        public string ProjectPath
        {
            get
            {
                // The value is cached after the first resolution. Changing UseDefaultRootPath
                // after the first read has no effect until SetRootPath replaces the cached value.
                if (string.IsNullOrEmpty(projectPath))
                {
                    if (!UseDefaultRootPath && isolatedStorage != null)
                    {
                        // Get path from isolated storage (user/offline settings)
                        projectPath = isolatedStorage.GetValue(rootPathKey, defaultRootPath);
                    }
                    else
                    {
                        projectPath = defaultRootPath;
                    }
                }

                return projectPath;
            }
        }

        public string ProjectDataPath
        {
            get
            {
                // UseDefaultRootPath takes precedence over the temp-folder option. When it is set,
                // data goes under ProjectPath even if useLocalTemporaryFolder is true.
                if (!UseDefaultRootPath && useLocalTemporaryFolder)
                {
                    return tempDataFolderPath;
                }

                return ProjectPath;
            }
        }

        public FileStorageSettings(IIsolatedStorage _isolatedStorage, bool _useLocalTemp)
        {
            isolatedStorage = _isolatedStorage;
            useLocalTemporaryFolder = _useLocalTemp;
        }

        public FileStorageSettings()
        {
        }

        public void SetRootPath(string path, bool writeToIsolatedStorage = true)
        {
            // Directory.CreateDirectory also creates any missing parent folders, so a nested path
            // that does not exist yet is accepted.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // This overrides the cached path whatever UseDefaultRootPath says. ProjectDataPath
            // still returns the temp folder when that option is active.
            projectPath = path;

            if (writeToIsolatedStorage && isolatedStorage != null)
            {
                isolatedStorage.SetValue(rootPathKey, projectPath);
            }
        }
    }
}
