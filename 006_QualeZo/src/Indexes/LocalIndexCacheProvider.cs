using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace QualeZo.Indexes
{
    /// <summary> Cache provider which uses the filesystem to store its indices </summary>
    public class LocalIndexCacheProvider : IIndexCacheProvider
    {
        /// <summary> List of currently available filenames, stored outside filesystem for performance </summary>
        private HashSet<string> availableCaches;

        /// <summary> Main cache directory, constant per session </summary>
        private readonly string mainDirectory;

        /// <summary> Local version directory name, constant per session </summary>
        private readonly string versionDirectory;

        /// <summary> Maximum cache size on disk in MB. When exceeded, the oldest cache files will be removed until the cache fits again </summary>
        private readonly int maxSize;

        /// <summary> If no cache size parameter is set, this cache size should be used. </summary>
        private const int DEFAULT_CACHE_SIZE_MB = 1024;

        /// <summary>
        /// Whether or not to use the MessagePack serializer instead of the legacy index serializer
        /// </summary>
        private readonly bool useCustomIndexFormatter;

        /// <summary>
        /// Parameters: maxCacheSize in MB, where zero or negative means DEFAULT_CACHE_SIZE_MB;
        /// version names the only subdirectory kept; _directory is used only if it already exists.
        /// Any failure is logged and leaves availableCaches null, which turns every later lookup
        /// and store into a no-op.
        /// </summary>
        public LocalIndexCacheProvider(int maxCacheSize, string version, string _directory = null, bool useCustomIndexFormatter = false)
        {
            try
            {
                this.useCustomIndexFormatter = useCustomIndexFormatter;

                //Set maximum size and prepare directories
                maxSize = maxCacheSize > 0 ? maxCacheSize : DEFAULT_CACHE_SIZE_MB;

                // A missing custom directory is not created, so the cache falls back to the
                // per-user application data folder.
                if (!string.IsNullOrEmpty(_directory) && Directory.Exists(_directory))
                    mainDirectory = _directory;
                else
                    mainDirectory = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "IxdeLia",
                        "Cache"
                    );

                // Each version gets its own folder, so caches written by another version are never
                // read and are removed by CleanCache.
                versionDirectory = Path.Combine(mainDirectory, version);
                CreateCacheDirectoryIfNeeded();

                //Read file names outside filesystem and delete old cache if too large
                CleanCache();
                // Reads the names only after cleaning, so deleted files are not listed as
                // available.
                ReadAvailableCachesFromDirectory(versionDirectory);
            }
            catch (Exception e)
            {
                CoreGlobals.Logger?.Error("IndexCache constructor", e);
            }
        }

        private void CreateCacheDirectoryIfNeeded()
        {
            if (!string.IsNullOrEmpty(mainDirectory) && !Directory.Exists(mainDirectory))
                Directory.CreateDirectory(mainDirectory);

            if (!string.IsNullOrEmpty(versionDirectory) && !Directory.Exists(versionDirectory))
                Directory.CreateDirectory(versionDirectory);
        }

        /// <summary> Check if an index exists inside of the local cache folder for the given checksum,
        /// preferring an OCR index over a regular pdf index </summary>
        public bool ContainsIndex(Document doc, string checksum, out IndexCacheState indexCacheState)
        {
            indexCacheState = IndexCacheState.NOT_CACHED;
            // Null means construction failed, so the cache behaves as empty.
            if (availableCaches == null)
                return false;

            try
            {
                //Instead of checking on the filesystem if a file exists (which would add extra overhead to the processes)
                //just check the available caches that are read at the start of each instance
                if (availableCaches.Contains(checksum + ".ocr"))
                {
                    indexCacheState = IndexCacheState.FROM_OCR;
                    return true;
                }

                if (availableCaches.Contains(checksum))
                {
                    indexCacheState = IndexCacheState.FROM_PDF;
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                CoreGlobals.Logger?.Error(nameof(ContainsIndex), e);
                return false;
            }
        }

        public IndexCollection RetrieveIndex(Document doc, string checksum, out IndexCacheState indexCacheState)
        {
            if (availableCaches == null)
            {
                indexCacheState = IndexCacheState.NOT_CACHED;
                return null;
            }

            string mainFile = null;
            try
            {
                // Same preference as ContainsIndex, where an OCR index wins over a PDF index for
                // the same checksum.
                if (availableCaches.Contains(checksum + ".ocr"))
                {
                    mainFile = checksum + ".ocr";
                    indexCacheState = IndexCacheState.FROM_OCR;
                }
                else if (availableCaches.Contains(checksum))
                {
                    mainFile = checksum;
                    indexCacheState = IndexCacheState.FROM_PDF;
                }
                else
                {
                    indexCacheState = IndexCacheState.NOT_CACHED;
                    return null;
                }
                
                //Read serialized byte array and deserialize it
                using (var stream = File.OpenRead(Path.Combine(versionDirectory, mainFile) + ".dscache"))
                {
                    // Reads the whole file in one call. Files over 2 GB make Convert.ToInt32
                    // throw, and that is caught below as a cache miss.
                    var arr = new byte[stream.Length];
                    stream.Read(arr, 0, Convert.ToInt32(stream.Length));

                    // The flag must match the format the files were written with. A mismatch fails
                    // to deserialize and is reported as NOT_CACHED.
                    if (useCustomIndexFormatter)
                        return IndexForDocumentFastSerializable.FromByteArr(arr, doc).ToIndexCollection();
                    else
                        return IndexForDocument.FromByteArr(arr, doc).ToIndexCollection();
                        
                }
            }
            catch (Exception e)
            {
                CoreGlobals.Logger?.Error(nameof(RetrieveIndex), e);
                indexCacheState = IndexCacheState.NOT_CACHED;
                return null; 
            }
        }

        /// <summary> 
        /// Serialize index and store it into local cache folder 
        /// </summary>
        public void StoreIndex(IndexCollection indexes, Document doc, string checksum, bool ocr = false)
        {
            byte[] serializedIndex;
            if (useCustomIndexFormatter)
                serializedIndex = new IndexForDocumentFastSerializable(indexes).Serialize();
            else
                serializedIndex = new IndexForDocument(indexes).Serialize();

            StoreIndex(serializedIndex, doc, checksum, ocr);
        }

        public void StoreIndex(byte[] serializedIndex, Document doc, string checksum, bool ocr = false)
        {
            if (availableCaches == null)
                return;

            try
            {
                CreateCacheDirectoryIfNeeded();

                // The ".ocr" suffix keeps OCR and PDF indexes for the same checksum in separate
                // files. ".dscache" is added on top and stripped again by
                // GetFileNameWithoutExtension.
                string filename = checksum + (ocr ? ".ocr" : "");

                //Store the hash of the file in the files list such that it doesn't have to be re-read from the filesystem when multiple instances
                //are running simulateneously for performance
                if (!availableCaches.Contains(filename))
                {
                    //Store full file
                    using (var stream = File.OpenWrite(Path.Combine(versionDirectory, filename) + ".dscache"))
                    {
                        stream.Write(serializedIndex, 0, serializedIndex.Length);
                        // The name is only added after the write succeeded. If Write throws, the
                        // name stays unlisted even though a partial file may exist.
                        availableCaches.Add(filename);
                    }
                }
            }
            catch (Exception e)
            {
                CoreGlobals.Logger?.Error(nameof(StoreIndex), e);
            }
        }

        private void ReadAvailableCachesFromDirectory(string directory)
        {
            availableCaches = new HashSet<string>();

            //Read all file names in directory
            foreach (string file in Directory.EnumerateFiles(directory))
                availableCaches.Add(Path.GetFileNameWithoutExtension(file));
        }

        /// <summary>
        /// Runs once per construction. Files are deleted oldest first while they are older than 30
        /// days or the total is still above maxSize. Example: 1200 MB in total with maxSize 1024
        /// deletes the oldest files until 1024 MB or less remain.
        /// </summary>
        private void CleanCache()
        {
            //Remove any directory which isn't relevant to the current version
            foreach (string d in Directory.EnumerateDirectories(mainDirectory))
                if (Path.Combine(mainDirectory, new DirectoryInfo(d).Name) != versionDirectory)
                    Directory.Delete(d, true);

            //Sort on last edit timestamp (oldest first)
            var files = Directory.EnumerateFiles(versionDirectory).Select(file => new FileInfo(file)).OrderBy(info => info.LastWriteTime).ToArray();
           
            //Sum size of all file in MB
            var totalSize = files.Sum(file => file.Length) / (1024d * 1024d);

            for (int i = 0; i < files.Length; i++)
            {
                //Don't keep files in cache for more than 30 days
                bool tooOld = (DateTime.Now - files[i].LastWriteTime).TotalDays > 30;
                bool cacheTooBig = totalSize > maxSize;

                // Files are sorted oldest first, so once one file is both recent enough and fits,
                // all later ones do too.
                if (!(tooOld || cacheTooBig))
                    break;

                totalSize -= files[i].Length / (1024d * 1024d);
                File.Delete(files[i].FullName);
            }
        }

        public bool IsEmbeddedIndex() => false;
    }
}
