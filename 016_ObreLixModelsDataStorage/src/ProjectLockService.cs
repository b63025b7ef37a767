/*
 * Marks a project as in use with a hidden empty file in ProjectPath, named after the project plus
 * .lock, whose last write time serves as a heartbeat. A lock holds only while that time is within
 * LockTimeout minutes; a check that finds it older deletes it and reports the project free. With
 * UseDefaultRootPath set, locking writes nothing and checks report unlocked.
 */
using ObreLix.Models.DataStorage.Interfaces;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ObreLix.Models.DataStorage
{
    public class ProjectLockService: IProjectLockService
    {
        private readonly IFileStorageSettings storageSettings;

        private string RootPath => storageSettings.ProjectPath;
        /// <summary>
        /// Minutes, read once at construction; ProjectLockSettings defaults it to 5.
        /// </summary>
        private readonly int projectLockTimeout;
        private const string LockFileExtension = ".lock";

        public ProjectLockService(IFileStorageSettings _storageSettings, IOptions<ProjectLockSettings> _projectLockSettings)
        {
            storageSettings = _storageSettings;
            projectLockTimeout = _projectLockSettings.Value.LockTimeout;
        }

        public async Task<bool> LockProject(string projectName)
        {
            if (!storageSettings.UseDefaultRootPath)
            {
                var path = Path.Combine(RootPath, projectName + LockFileExtension);
                // A stale lock is deleted by this check and recreated below. A fresh lock is kept
                // and only its time refreshed, and the method returns true either way.
                if (!await IsProjectLockedAsync(projectName))
                {
                    File.Create(path).Close();
                    File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
                }
                File.SetLastWriteTimeUtc(path, DateTime.UtcNow);
            }
            return true;
        }

        public async Task<bool> UnlockProject(string projectName)
        {
            return await Task.Run(() =>
            {
                var path = Path.Combine(RootPath, projectName + LockFileExtension);
                if (!File.Exists(path))
                    return true;

                File.Delete(path);
                // Returns true only if the file is really gone; a lock that never existed also
                // counts as unlocked.
                return !File.Exists(path);
            });
        }

        public bool IsProjectLocked(string projectName)
        {
            return CheckProjectLocked(projectName);
        }

        public async Task<bool> IsProjectLockedAsync(string projectName)
        {
            return await Task.Run(()=> { return CheckProjectLocked(projectName); });
        }

        private bool CheckProjectLocked(string projectName)
        {
            if (!storageSettings.UseDefaultRootPath)
            {
                var lockFiles = Directory.GetFiles(RootPath);
                foreach (var lockFile in lockFiles)
                {
                    // Only this project's own lock file, the name LockProject writes, matches.
                    if (Path.GetFileName(lockFile) == projectName + LockFileExtension)
                    {
                        var lastAccessedAt = File.GetLastWriteTimeUtc(lockFile);
                        // With LockTimeout 5 the limit is 300 seconds: a lock last written 301
                        // seconds ago is deleted and false returned, while one written 200 seconds
                        // ago keeps the project locked.
                        if ((DateTime.UtcNow - lastAccessedAt).TotalSeconds > projectLockTimeout * 60)
                        {
                            File.Delete(lockFile);
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
