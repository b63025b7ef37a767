/*
 * Keeps string settings in an in-memory dictionary backed by a key=value text file in isolated
 * storage. Each accessor reads the file first if no read has yet succeeded, so a failed read is
 * retried later. Each SetValue call rewrites the whole file from the dictionary. The typed
 * overloads build on the string calls: integers are stored as decimal text and booleans as "1" or
 * "0".
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;

namespace QualeZo.Services.IsolatedStorage
{
    public class IsolatedStorageController : IIsolatedStorage
    {
        private readonly IsolatedStorageFile isolatedStorageFile;
        /// <summary>
        /// Set only once the file has been read in full, so a failed read is attempted again on
        /// the next access.
        /// </summary>
        private bool settingsLoadedFromFile;

        /// <summary>
        /// SaveSettings writes exactly the contents of this dictionary: every value read from the
        /// file plus every value set since.
        /// </summary>
        private readonly Dictionary<string, string> settings = new();

        public IsolatedStorageController(IsolatedStorageFile _isolatedStorageFile)
        {
            this.isolatedStorageFile = _isolatedStorageFile;
            // A read failure is only logged, so construction still succeeds with an empty
            // dictionary.
            LoadSettingsIfNeeded();
        }

        public bool Contains(string key)
        {
            LoadSettingsIfNeeded();
            return settings.ContainsKey(key);
        }

        public void SetValue(string key, string value)
        {
            try
            {
                LoadSettingsIfNeeded();
                settings[key] = value;
                // The value is stored in memory before the save, and SaveSettings logs its own
                // write errors, so after a failed write memory holds the value while the file may
                // not.
                SaveSettings();
            }
            catch (System.Exception e)
            {
                CoreGlobals.Logger?.Error("Failed to save setting with key " + key + ".", e);
            }
        }

        public void SetBooleanValue(string key, bool value)
        {
            string s = value ? "1" : "0";
            SetValue(key, s);
        }

        public string GetValue(string key, string defaultValue = null)
        {
            try
            {
                LoadSettingsIfNeeded();
                return settings != null && settings.ContainsKey(key) ? settings[key] : defaultValue;
            }
            catch (System.Exception e)
            {
                CoreGlobals.Logger?.Error("Failed to save setting with key " + key + ".", e);

                return defaultValue;
            }
        }

        public int GetValue(string key, int defaultValue = 0)
        {
            // The default goes in as text, so both a missing key and an unparsable stored value
            // end as defaultValue; for example, stored "abc" with default 5 gives 5.
            return int.TryParse(
                GetValue(key, defaultValue.ToString()),
                out var result) ? result : defaultValue;
        }

        public long GetValue(string key, long defaultValue = 0)
        {
            return long.TryParse(
                GetValue(key, defaultValue.ToString()),
                out var result) ? result : defaultValue;
        }

        public bool GetBooleanValue(string key, bool defaultValue)
        {
            string s = defaultValue ? "1" : "0";
            string str = GetValue(key, s);
            // Any other text, such as "true", throws instead of falling back to the default.
            if (str != "0" && str != "1")
            {
                throw new System.InvalidOperationException("GetBooleanValue is used to access a value that is not boolean.");
            }
            return str == "1";
        }

        private void LoadSettingsIfNeeded()
        {
            if (settingsLoadedFromFile)
            {
                return;
            }
            try
            {
                // OpenOrCreate means a missing file reads as no settings and leaves an empty file.
                using var isoStream = new IsolatedStorageFileStream
                    ("ixdelia_settings.txt", FileMode.OpenOrCreate, isolatedStorageFile);
                using var reader = new StreamReader(isoStream);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int sep = line.IndexOf('=');
                    // Splits at the first '=', so "a=b=c" gives key "a" and value "b=c"; lines
                    // without '=' are skipped.
                    if (sep != -1)
                    {
                        string key = line.Substring(0, sep);
                        string value = line.Substring(sep + 1);
                        // Keys already held in memory, set since or read before, are kept; a
                        // duplicate key in the file keeps its first value.
                        settings.TryAdd(key, value);
                    }
                }
                settingsLoadedFromFile = true;
            }
            catch (System.Exception e)
            {
                CoreGlobals.Logger?.Warn("Could not read settings file", e);
            }
        }

        private void SaveSettings()
        {
            if (settings == null)
            {
                return;
            }

            lock (settings)
            {
                try
                {
                    // FileMode.Create truncates, so every save rewrites all entries from scratch.
                    using var isolatedStream = new IsolatedStorageFileStream("ixdelia_settings.txt", FileMode.Create, isolatedStorageFile);
                    using var stream = new StreamWriter(isolatedStream);
                    foreach (var pair in settings)
                    {
                        stream.WriteLine(pair.Key + "=" + pair.Value);
                    }
                }
                catch (System.Exception e)
                {
                    CoreGlobals.Logger?.Error("Could not write settings file", e);
                }
            }
        }
    }
}
