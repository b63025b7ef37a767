using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Program.Tests
{
    /// <summary>
    /// What the program keeps under ApplicationData ($XDG_CONFIG_HOME here, else ~/.config), such as
    /// ResourceService's custom_tickmarks.csv, goes to a new folder of this run, set before any test
    /// starts: no run reads or writes the machine user's files, nor what an earlier run left behind.
    /// </summary>
    internal static class RunApplicationData
    {
        [ModuleInitializer]
        internal static void UseAFolderOfThisRun()
        {
            string folder = Directory.CreateTempSubdirectory("program-tests-config-").FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(folder, true);
        }
    }
}
