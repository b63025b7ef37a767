/*
 * Loads tickmark stamps from two CSV files in the user's application data folder and keeps each
 * list in a cache that is read from disk only while it is empty. Custom stamps can also be added
 * and deleted, and both the file and the cache are updated. SaveCustomTickmarkStamp calls the
 * getter first so the file's rows are cached before the new stamp is added.
 * DeleteCustomTickmarkStamp rewrites the whole file from that cache. Every method catches all
 * exceptions and falls back to an empty list or does nothing.
 */
using CsvHelper;
using ObreLix.Interfaces;
using ObreLix.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ObreLix.Services
{
    /// <summary>
    /// Represents the resource service.
    /// </summary>
    /// <seealso cref="ObreLix.Interfaces.IResourceService" />
    public class ResourceService : IResourceService
    {
        /// <summary>
        /// Both paths are resolved once per instance. Only SaveCustomTickmarkStamp creates the
        /// folder, and only for the custom file.
        /// </summary>
        private readonly string defaultTickmarksCsvPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IxdeLia",
            "default_tickmarks.csv");
        private readonly string customTickmarksCsvPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IxdeLia", 
            "custom_tickmarks.csv");

        /// <summary>
        /// An empty list means not loaded yet. A file with no records leaves it empty, so the file
        /// is read again on the next call.
        /// </summary>
        private List<DefaultTickmarkStampCsv> defaultTickmarkStamps = new List<DefaultTickmarkStampCsv>();
        private List<CustomTickmarkStampCsv> customTickmarkStamps = new List<CustomTickmarkStampCsv>();

        /// <summary>
        /// Gets the default tickmarks.
        /// </summary>
        /// <returns>Default Tickmark stamps.</returns>
        public List<DefaultTickmarkStampCsv> GetDefaultTickmarkStamps()
        {
            try
            {
                // A missing file yields a fresh empty list and leaves the cache untouched.
                if (!File.Exists(defaultTickmarksCsvPath))
                {
                    return new List<DefaultTickmarkStampCsv>();
                }

                if (defaultTickmarkStamps.Count == 0)
                {
                    using (var reader = new StreamReader(defaultTickmarksCsvPath))
                    using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture, false))
                    {
                        var records = csv.GetRecords<DefaultTickmarkStampCsv>();
                        // ToList runs the lazy GetRecords enumeration while the reader is still
                        // open. Enumerating after the using blocks would read from a disposed
                        // stream.
                        defaultTickmarkStamps = records.ToList();
                    }
                }

                // The cached list itself is returned, so a caller's changes to it show up in later
                // calls and in the delete path.
                return defaultTickmarkStamps;
            }
            catch (Exception)
            {
                // A read or parse error yields an empty list, and the cache keeps whatever it held
                // before.
                return new List<DefaultTickmarkStampCsv>();
            }
        }

        /// <summary>
        /// Gets the custom tickmark stamps.
        /// </summary>
        /// <returns>Custom Tickmark stamps.</returns>
        public List<CustomTickmarkStampCsv> GetCustomTickmarkStamps()
        {
            try
            {
                if (!File.Exists(customTickmarksCsvPath))
                {
                    return new List<CustomTickmarkStampCsv>();
                }

                if (customTickmarkStamps.Count == 0)
                {
                    using (var reader = new StreamReader(customTickmarksCsvPath))
                    using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture, false))
                    {
                        var records = csv.GetRecords<CustomTickmarkStampCsv>();
                        customTickmarkStamps = records.ToList();
                    }
                }

                return customTickmarkStamps;
            }
            catch (Exception)
            {
                return new List<CustomTickmarkStampCsv>();
            }
        }

        /// <summary>
        /// Saves the custom tickmark stamp.
        /// </summary>
        /// <param name="stamp">Stamp to be added.</param>
        public void SaveCustomTickmarkStamp(CustomTickmarkStampCsv stamp)
        {
            try
            {
                // Make sure the stamps already in the file are loaded.
                GetCustomTickmarkStamps();

                // A new file gets a header row before the stamp. Its last row is written without a
                // line break.
                if (!File.Exists(customTickmarksCsvPath))
                {
                    // Create CSV and write header.
                    Directory.CreateDirectory(Path.GetDirectoryName(customTickmarksCsvPath));
                    using (var fileStream = File.Create(customTickmarksCsvPath))
                    using (var writer = new StreamWriter(fileStream))
                    using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture, false))
                    {
                        csv.WriteHeader<CustomTickmarkStampCsv>();
                        csv.NextRecord();
                        csv.WriteRecord(stamp);
                    }
                }
                else
                {
                    // Just add stamp.
                    using (var writer = new StreamWriter(customTickmarksCsvPath, true))
                    using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture, false))
                    {
                        // The line break comes before the record, because the create path ends the
                        // file without one.
                        csv.NextRecord();
                        csv.WriteRecord(stamp);
                    }
                }

                // The stamp is cached only after the file write returns without an exception.
                customTickmarkStamps.Add(stamp);
            }
            catch (Exception)
            {
                // swallow
                return;
            }
        }

        /// <summary>
        /// Deletes the custom stamp.
        /// </summary>
        /// <param name="stamp">Stamp to be deleted.</param>
        public void DeleteCustomTickmarkStamp(CustomTickmarkStampCsv stamp)
        {
            try
            {
                // With no file there is nothing to delete, and the cache is left as it is.
                if (!File.Exists(customTickmarksCsvPath))
                {
                    return;
                }

                // Check if exists
                var existingStamp = GetCustomTickmarkStamps().FirstOrDefault(ss => ss.Name == stamp.Name && ss.Text == stamp.Text && ss.Status == stamp.Status);

                // Stamps match on Name, Text and Status, and only the first match is removed. For
                // example, with two identical stamps, one stays. The file is rewritten only when
                // the cache removal succeeds.
                if (existingStamp != null && customTickmarkStamps.Remove(existingStamp))
                {
                    // Opening with append set to false truncates the file, so it is rebuilt from
                    // the header and the remaining cached stamps.
                    using (var writer = new StreamWriter(customTickmarksCsvPath, false))
                    using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture, false))
                    {
                        csv.WriteHeader<CustomTickmarkStampCsv>();
                        csv.NextRecord();
                        csv.WriteRecords(customTickmarkStamps);
                    }
                }
            }
            catch (Exception)
            {
                // swallow
                return;
            }
        }
    }
}
