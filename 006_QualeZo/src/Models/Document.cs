/*
 * Tracks one document file and lazily works out its SHA-256 checksum, file size, page count and
 * per-page rotation and size, raising PropertyChanged as state flags change. Bytes come from
 * GetStream. SetCachedStreamGetContents keeps them behind a weak reference, and GetCachedStream
 * reads the file again once they are collected. When the file can be read, computing the checksum
 * also fills the file size and, through PopulateCachedDocumentData, NumPages, PageRotations and
 * WidthHeightByPage. LoadChecksum compares the result with the value stored by
 * SetExpectedChecksum. InvalidateCachedDocumentData clears the derived values so the next read
 * computes them again.
 */
using IxdeLia.Domain.Enums;
using IxdeLia.Index.Processor.Models;
using QualeZo.Interfaces;
using QualeZo.Models.Documents;
using QualeZo.TableDetection;
using QualeZo.Utils;
using DevExpress.Pdf;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace QualeZo.Models
{
    /// <summary>
    /// Setters that check for equality raise PropertyChanged only on a real change; Compressed,
    /// IsIndexing, Missing, Corrupted and OCRState raise it on every assignment.
    /// </summary>
    public class Document : IDocument
    {
        private string fileName;
        private bool compressed;
        private bool isIndexing;
        private bool isIndexed;
        private bool missing;
        private bool corrupted;
        private bool checksumMismatch;
        private DocumentOCRState ocrState;
        /// <summary>
        /// Holds the file bytes weakly so the garbage collector may reclaim them; once they are
        /// collected, TryGetCachedStream fails and GetCachedStream reads the file again.
        /// </summary>
        private WeakReference<byte[]> cachedData = null;
        /// <summary>
        /// Null means not yet worked out; the FileSizeHumanReadable getter then asks
        /// GetFileSizeInBytes to fill it through the FileSizeBytes setter.
        /// </summary>
        private string fileSizeHumanReadable = null;
        /// <summary>
        /// Read only by InvalidPassword, which reports a bad password when this is set and Password
        /// is null.
        /// </summary>
        protected bool passwordAttempted = false;
        private IDocumentTables documentTables = null;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool AzureOcrEnabled { get; set; } = false;
      
        public bool ChecksumMismatch
        {
            get => checksumMismatch;
            set
            {
                // The event fires only when the flag actually changes, so repeated LoadChecksum
                // calls with the same outcome raise nothing.
                if (checksumMismatch != value)
                {
                    checksumMismatch = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ChecksumMismatch)));
                }
            }
        }

        public string FileName
        {
            get => fileName;
            set
            {
                if(fileName != value) 
                {
                    fileName = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileName)));
                }
            }
        }
        public virtual string FilePath { get; set; }
        public string RelativeFilePath { get; set; }
        public string WorkbookPath { get; set; }

        /// <summary>
        ///     The size of the file in bytes. This value is cached, and can be 
        ///     updated using <see cref="GetFileSizeInBytes(bool, Stream)"/>.
        /// </summary>
        private long fileSizeBytes = -1;

        /// <summary>
        /// -1 means unknown and makes GetFileSizeInBytes measure again. This setter raises no event
        /// of its own; it rebuilds the readable string, whose setter raises FileSizeHumanReadable
        /// when the text differs.
        /// </summary>
        public long FileSizeBytes 
        { 
            get => fileSizeBytes; 
            set 
            { 
                if(fileSizeBytes != value)
                {
                    fileSizeBytes = value;
                    FileSizeHumanReadable = FormatterCore.ConvertFileSizeToHumanReadable(fileSizeBytes);
                }       
            } 
        }

        public string FileSizeHumanReadable
        {
            get
            {
                // If both paths are set but neither FilePath nor WorkbookPath plus
                // RelativeFilePath names an existing file, FileSizeBytes stays -1, nothing is
                // assigned and this returns null.
                if (fileSizeHumanReadable == null)
                {
                    GetFileSizeInBytes();
                }
                return fileSizeHumanReadable;
            }
            set
            {
                if (fileSizeHumanReadable != value)
                {
                    fileSizeHumanReadable = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileSizeHumanReadable)));
                }
            }
        }
        public bool Compressed
        { 
            get => compressed;
            set 
            {
                compressed = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Compressed)));
            }
        }

        public string Password { get; set; }
        /// <summary>
        /// True only after a password attempt has left Password null; DocumentStringWithState shows
        /// it as [Invalid Password].
        /// </summary>
        public bool InvalidPassword => passwordAttempted && Password == null;

        public bool IsIndexing 
        { 
            get => isIndexing;
            set 
            { 
                isIndexing = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsIndexing)));
            }
        }
        /// <summary>
        /// Raises no event itself; setting true clears IsIndexing, which raises IsIndexing. Setting
        /// false leaves IsIndexing as it is.
        /// </summary>
        public bool IsIndexed
        { 
            get => isIndexed;
            set 
            { 
                isIndexed = value;
                if(isIndexed) { IsIndexing = false; }
            }
        }

        public DocumentGroup Group { get; set; }
        public DateTime ImportedAt { get; set; }
        public StorageType StorageType { get; set; }
        public string ImportedBy { get; set; }
        public string ModifiedBy { get; set; }

        /// <summary>
        /// A missing file ends any indexing in progress by clearing IsIndexing before Missing is
        /// announced.
        /// </summary>
        public bool Missing
        {
            get => missing;
            set
            {
                missing = value;
                if (missing)
                {
                    IsIndexing = false;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Missing)));
            }
        }
        /// <summary>
        /// Same rule as Missing: an unreadable file clears IsIndexing. InvalidateCachedDocumentData
        /// resets the field without raising this event.
        /// </summary>
        public bool Corrupted
        {
            get => corrupted;
            set
            {
                corrupted = value;
                if (corrupted)
                {
                    IsIndexing = false;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Corrupted)));
            }
        }
        /// <summary>
        /// -1 means not yet counted. GetNumPages and PopulateCachedDocumentData fill it, and
        /// neither assigns it while ChecksumMismatch is true.
        /// </summary>
        public virtual int NumPages { get; protected set; } = -1;

        /// <summary>
        /// Empty means not computed. CalculateChecksum also returns empty for a missing or absent
        /// file, so in that case every Checksum read tries again.
        /// </summary>
        protected string checksum = string.Empty;
        public virtual string Checksum
        {
            get
            {
                if (string.IsNullOrEmpty(checksum))
                {
                    LoadChecksum();
                }
                return checksum;
            }
        }

        /// <summary>
        /// Loads or calculates the document checksum including some important information, document size, NumPages, PDF Rotation Data
        /// </summary>
        /// <param name="stream"></param>
        public void LoadChecksum(Stream stream = null)
        {
            // A supplied stream is hashed directly; otherwise the cached bytes are used, and
            // either path also refreshes file size and page data. The mismatch flag changes only
            // when an expected checksum exists, so a document without one is never flagged here.
            checksum = stream != null ? CalculateChecksumUpdateNumPagesUpdateFileSize(stream) : CalculateChecksum();
            if(!string.IsNullOrEmpty(ExpectedChecksum))
            {
                ChecksumMismatch = checksum != ExpectedChecksum;
            }
        }

        /// <summary>
        /// Should only be called when the document is fresh, and is known to be well-formed (e.g. just imported, not just loaded).
        /// </summary>
        /// <param name="expectedChecksum">Optional checksum, if not supplied uses the current checksum.</param>
        /// <param name="checksumMismatch">Optional parameter to manually set checksumMismatch without comparing the expected vs actual values. You should always pass <c>false</c> to this parameter along with a custom set expectedChecksum.</param>
        public void SetExpectedChecksum(string expectedChecksum = null, bool? checksumMismatch = null)
        {
            // Without an argument this reads Checksum, which may load and hash the file now.
            // ChecksumMismatch keeps its value unless one is passed, so this call alone does not
            // clear an earlier mismatch.
            ExpectedChecksum = expectedChecksum ?? Checksum;
            if (checksumMismatch != null)
            {
                ChecksumMismatch = (bool)checksumMismatch;
            }
        }

        public string ExpectedChecksum { get; private set; } = string.Empty;

        protected string CalculateChecksum()
        { 
            // A document marked Missing yields an empty checksum without touching the file system.
            if (Missing) 
            {
                return string.Empty;
            }
            // The using disposes only this MemoryStream; the byte array stays reachable through
            // cachedData until it is collected.
            using (var stream = GetCachedStream())
            {
                if (stream == null)
                {
                    return string.Empty;
                }
                return CalculateChecksumUpdateNumPagesUpdateFileSize(stream);
            }
        }

        /// <summary>
        /// The stream must be seekable, since Position is set. Order matters: the size comes from
        /// Length, and page parsing moves the position, so it is reset before hashing. The finally
        /// block rewinds again so the caller can reuse the stream even after an exception.
        /// </summary>
        protected string CalculateChecksumUpdateNumPagesUpdateFileSize(Stream stream)
        {
            stream.Position = 0;
            try 
            {
                // updates the file size after checkum is loaded
                GetFileSizeInBytes(stream: stream);

                // populate numpages
                PopulateCachedDocumentData(stream);

                // calculate checksum
                stream.Position = 0;
                using (SHA256 sha256 = SHA256.Create())
                {
                    // SHA-256 yields 32 bytes, which BitConverter writes as dash-separated
                    // uppercase hex pairs; removing the dashes and lowercasing gives a
                    // 64-character lowercase string that can be compared with ExpectedChecksum.
                    var hashed = BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", "").ToLower();
                    return hashed;
                }
            }
            finally 
            { 
                stream.Position = 0; 
            }
        }

        #region Silent Serialization Properties
        public bool HasUnreadableIndexCache { get; set; }
        public float LastScrollPosition { get; set; }
        #endregion

        #region Not Serialized into the Workbook
        public bool PasswordRetry { get; set; } = true;
        public int RotationAngle { get; set; }
        /// <summary>
        /// Keyed by 1-based page number. In this class, PopulateCachedDocumentData adds entries and
        /// InvalidateCachedDocumentData clears them.
        /// </summary>
        protected ConcurrentDictionary<int, PageRotationData> PageRotations = new ConcurrentDictionary<int, PageRotationData>();
        /// <summary>
        /// Page size after applying the page's Rotate value, width first, keyed by 1-based page
        /// number.
        /// </summary>
        protected ConcurrentDictionary<int, (double, double)> WidthHeightByPage = new ConcurrentDictionary<int, (double, double)>();

        public IndexingProgress IndexingProgress { get; } = new IndexingProgress();

        public DocumentOCRState OCRState
        {
            get => ocrState;
            set
            {
                ocrState = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OCRState)));
            }
        }

        public IDocumentTables DocumentTables
        {
            get => documentTables;
            set
            {
                if (value == documentTables)
                {
                    return;
                }
                documentTables = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DocumentTables)));
            }
        }

        public IndexCollection Indexes { get; set; }

        public bool UseExistingTables { get; set; }

        public Retention Retention { get; set; } 
        #endregion


        /// <summary>
        /// Random by default; the string constructor replaces it when given a non-empty value.
        /// </summary>
        public Guid Guid { get; set; } = Guid.NewGuid();

        public Dictionary<string, List<string>> StorageLocations { get; set; } = new Dictionary<string, List<string>>();
        
        public Document(string guid) 
        { 
            // Guid.Parse throws FormatException on a malformed non-empty string; a null or empty
            // string keeps the random Guid.
            if (!string.IsNullOrEmpty(guid))
            {
                Guid = Guid.Parse(guid);
            }
        }
       
        public Document() {}

        /// <summary>
        /// Loads straight from FilePath, bypassing the cached bytes and, unlike the stream
        /// overload, catching no load errors.
        /// </summary>
        public virtual DocumentProcessor GetDocumentProcessor()
        {
            var processor = new DocumentProcessor();
            processor.LoadDocument(FilePath);
            return processor;
        }

        /// <summary>
        /// Returns null for a null stream, or after logging when loading throws;
        /// PopulateCachedDocumentData treats null as nothing to read.
        /// </summary>
        public DocumentProcessor GetDocumentProcessor(Stream stream)
        {
            if(stream == null)
            {
                return null;
            }

            try
            {
                var processor = new DocumentProcessor();
                processor.LoadDocument(stream);
                return processor;
            }
            catch (Exception e)
            {
                CoreGlobals.Logger?.Error("GetDocumentProcessor", e);
                return null;
            }
        }

        public int GetNumPages()
        {
            // Counts pages only while the count is unknown and there is no checksum mismatch; with
            // a mismatch, an unknown count stays -1.
            if(NumPages == -1 && !ChecksumMismatch)
            {
                using(var processor = GetDocumentProcessor())
                {
                    if(processor != null)
                    {
                        NumPages = processor.Document.Pages.Count;
                    }
                }
            }
            return NumPages;
        }

        public PageRotationData GetPageRotation(int pageNumber)
        {
            if(!PageRotations.ContainsKey(pageNumber))
            {
                // Parses the file only when the count is unknown or the page is within range.
                // Example: with NumPages 5, page 7 returns null at once; with NumPages -1 the file
                // is parsed first. Parsing uses FilePath, not the cached bytes.
                if(NumPages == -1 || pageNumber <= NumPages) 
                {
                    PopulateCachedDocumentData();
                }
            }

            return PageRotations.TryGetValue(pageNumber, out var page) ? page : null;
        }

        public Dictionary<int, (double width, double height)> GetWidthHeightByPage()
        {
            // An empty cache triggers a parse, so a document that yields no pages is parsed again
            // on every call.
            if (WidthHeightByPage == null || !WidthHeightByPage.Any())
            {
                PopulateCachedDocumentData();
            }
            // Returns a copy, so callers cannot change the cache.
            return WidthHeightByPage?.ToDictionary(entry => entry.Key, entry => entry.Value)
                ?? new Dictionary<int, (double, double)>();
        }

        /// <summary>
        /// Each call returns a fresh MemoryStream that the caller must dispose; null means
        /// GetStream found no file.
        /// </summary>
        public Stream GetCachedStream()
        {
            if (TryGetCachedStream(out MemoryStream stream))
            {
                return stream;
            }

            using (var dataStream = GetStream())
            {
                var bytes = SetCachedStreamGetContents(dataStream);
                return bytes == null
                    ? null
                    : new MemoryStream(bytes);
            }
        }

        /// <summary>
        /// Writes fields directly, so no PropertyChanged is raised for Corrupted. FileSizeBytes,
        /// ExpectedChecksum and ChecksumMismatch keep their values.
        /// </summary>
        public void InvalidateCachedDocumentData()
        {
            cachedData = null;
            checksum = string.Empty;
            corrupted = false;
            PageRotations.Clear();
            WidthHeightByPage.Clear();
            NumPages = -1;
        }

        /// <summary>
        /// Maps each page number of the reduced document, counted from 1, to its page in the full
        /// file. With reverse false the listed pages are dropped; with true only they are kept.
        /// Example: for 5 pages and ids {2,4}, false gives {1:1, 2:3, 3:5} and true gives {1:2,
        /// 2:4}. Ids beyond the page count are ignored.
        /// </summary>
        public Dictionary<int, int> GetPageMappingWithout(int[] RemovePageIds, bool reverse = false)
        {
            Dictionary<int, int> mapping = new Dictionary<int, int>();
            using (var processor = GetDocumentProcessor())
            {
                var subsetDocPage = 1;
                for (int pageNumber = 1; pageNumber <= processor.Document.Pages.Count; pageNumber++)
                {
                    if (reverse && RemovePageIds.Contains(pageNumber) ||
                        !reverse && !RemovePageIds.Contains(pageNumber))
                    {
                        mapping.Add(subsetDocPage, pageNumber);
                        subsetDocPage++;
                    }
                }
            }
            return mapping;
        }

        public Dictionary<int, int> GetSnipPageMapping(IList<Snip> snips, bool onlyException)
        {
            // Matches snips by exact FileName; with onlyException set, only ExceptionSnip
            // instances count.
            IEnumerable<Snip> snipsToMap = snips.Where(snip => (snip.FileName == FileName) &&
                                                    (!onlyException || snip is ExceptionSnip));

            // Only the pages that have a snip from this file are kept, counted in the opened file,
            // so no cached page count is needed.
            int[] pagesHavingSnip = snipsToMap.Select(snip => snip.PageNumber).Distinct().ToArray();
            // Example: snips on pages 3, 3 and 7 give {3, 7}, so the mapping is {1:3, 2:7}.
            return GetPageMappingWithout(pagesHavingSnip, true);
        }

        public string DocumentString(int maxFileChars = 150)
        {
            // Example: with the default limit of 150, a 200-character name becomes its first 150
            // characters, trailing spaces trimmed, followed by three dots.
            if (FileName.Length <= maxFileChars)
            {
                return FileName;
            }
            return FileName.Substring(0, maxFileChars).Trim() + "...";
        }
        public string DocumentStringWithState(ISnipService snipService, int maxFileChars = 150)
        {
            // Suffixes are appended in a fixed order: not found, unreadable, invalid password,
            // then the snip count when it is nonzero.
            var numSnips = snipService.GetNumberOfSnipsForDocument(this.FileName);
            var fileString = DocumentString(maxFileChars);
            return fileString +
                (this.Missing ? " [Not found]" : "") +
                (this.Corrupted ? " [Unreadable]" : "") +
                (this.InvalidPassword ? " [Invalid Password]" : "") +
                (numSnips == 0 ? "" : " |" + Util.GetDisplayMultipleSnips(numSnips));
        }

        public string DocumentOCRStateAsString()
        {
            switch (OCRState)
            {
                case DocumentOCRState.NoText:
                    return "No text";
                case DocumentOCRState.ExternalOcr:
                    return "Contains text";
                case DocumentOCRState.IxdeLiaOcr:
                    return "OCR";
                default:
                    return "-";
            }
        }

        /// <summary>
        /// Returns a stream from the file system. Has no caching of any kind.
        /// </summary>
        /// <returns></returns>
        protected virtual Stream GetStream()
        {
            if (File.Exists(FilePath))
            {
                // FileShare.ReadWrite lets the file open while another process holds it for
                // writing. The caller owns and must dispose the returned stream.
                return File.Open(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            return null;
        }

        protected void CalculateOcrState(DocumentProcessor processor)
        {
            void Append()
            {
                OCRState = DocumentOCRState.ExternalOcr;
            }

            // A Producer equal to either CoreConstants producer value counts as ExternalOcr
            // without scanning words; this method never assigns IxdeLiaOcr.
            if (processor.Document.Producer == CoreConstants.IxdeLiaOcrAppendProducer ||
                processor.Document.Producer == CoreConstants.IxdeLiaOcrOverwriteProducer)
            {
                Append();
                return;
            }

            // Probing for a first word advances the processor's word cursor, so PrevWord steps it
            // back before returning.
            if (processor.NextWord() != null)
            {
                processor.PrevWord();
                Append();
                return;
            }

            // With no producer match and no words, the document is taken to have no text.
            OCRState = DocumentOCRState.NoText;
        }

        /// <summary>
        /// Applies the -DS suffix to FilePath and FileName, and to RelativeFilePath only when it is
        /// set.
        /// </summary>
        public void CreateDSFile()
        {
            this.FilePath = AddDSBeforeExtensionCaseInsensitive(FilePath);
            this.FileName = AddDSBeforeExtensionCaseInsensitive(FileName);
            
            if (this.RelativeFilePath != null)
            {
                this.RelativeFilePath = AddDSBeforeExtensionCaseInsensitive(this.RelativeFilePath);
            }
        }

        public static string AddDSBeforeExtensionCaseInsensitive(string filepath)
        {
            // Only names ending in .pdf, in any letter case, change. Example: "Report.PDF" keeps
            // "Report", and its last four characters are lowercased to ".pdf" and become
            // "-DS.pdf", giving "Report-DS.pdf".
            if (!string.IsNullOrEmpty(filepath) && filepath.ToLower().EndsWith(".pdf"))
            {
                var toBeReplaced = filepath.Substring(filepath.Length - 4).ToLower().Replace(".pdf", "-DS.pdf");
                return filepath.Substring(0, filepath.Length - 4) + toBeReplaced;
            }
            return filepath;
        }

        /// <summary>
        ///     Returns the file size in bytes. If the file size has not been set, then it will
        ///     be recalculated using <see cref="FilePath"/> or <see cref="WorkbookPath"/> and
        ///     <see cref="RelativeFilePath"/>.
        /// </summary>
        /// <param name="invalidate"><c>true</c> if the value of <see cref="FileSizeBytes"/> 
        ///     should be invalidated, <c>false</c> if not and the cached value is acceptable.</param>
        /// <param name="stream">The cached stream to determine the length from.</param>
        /// <returns>The file size in bytes.</returns>
        public virtual long GetFileSizeInBytes(bool invalidate = false, Stream stream = null)
        {
            // Measures only when the size is unknown or invalidate is set. Sources are tried in
            // order: the given stream's Length, the file at FilePath, then WorkbookPath combined
            // with RelativeFilePath. If none exists, the old value, possibly -1, is kept.
            if (FileSizeBytes == -1 | invalidate)
            {
                try
                {
                    if (stream != null)
                    {
                        FileSizeBytes = stream.Length;
                    }
                    else
                    {
                        FileInfo toBeSaved = new FileInfo(FilePath);
                        if (toBeSaved.Exists)
                        {
                            FileSizeBytes = toBeSaved.Length;
                        }
                        else
                        {
                            FileInfo fileInfo = new FileInfo(Path.Combine(WorkbookPath, RelativeFilePath));
                            if (fileInfo.Exists)
                            {
                                FileSizeBytes = fileInfo.Length;
                            }
                        }
                    }
                }
                catch (ArgumentNullException)
                {
                    // Reached when FilePath, WorkbookPath or RelativeFilePath is null; records 0
                    // without logging.
                    FileSizeBytes = 0;
                }
                catch (Exception e)
                {
                    // Any other failure also records 0, and is logged.
                    FileSizeBytes = 0;
                    CoreGlobals.Logger.Error("GetFileSizeInBytes", e);
                }
            }
            return FileSizeBytes;
        }

        /// <summary>
        ///     Return <value>True</value> if the document can be processed. I.e. it is not <see cref="Missing"/>,
        ///     nor <see cref="Corrupted"/>, nor has a <see cref="ChecksumMismatch"/>.
        /// </summary>
        /// <returns>Return <value>True</value> if the document is considered available for processing.</returns>
        public bool IsAvailableForProcessing()
        {
            return !(Missing || Corrupted || ChecksumMismatch);
        }
        
        public virtual bool DocumentExistsInFileSystemAndCanBeRead()
        {
            // True only if the file exists and can be opened for reading at this moment.
            return File.Exists(FilePath) && CanBeRead(FilePath);
        }

        protected virtual bool CanBeRead(string path)
        {
            try
            {
                // Opening without a share argument requests no sharing, so a file already open
                // elsewhere counts as unreadable. Only IOException gives false; other exceptions,
                // such as UnauthorizedAccessException, reach the caller.
                File.Open(path, FileMode.Open, FileAccess.Read).Dispose();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public virtual bool IsDocumentWithoutText()
        {
            // Reads from FilePath; throws ArgumentException when the processor is null, and
            // reports no text when there is no first word.
            using (var processor = GetDocumentProcessor())
            {
                if(processor == null)
                {
                    throw new ArgumentException("Document can't be processed");
                }
                else
                {
                    var word = processor.NextWord();
                    if (word == null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        ///     Returns whether a given stream can be obtained from a cached weak reference 
        ///     field or not.
        /// </summary>
        /// <param name="cachedStream"></param>
        /// <returns></returns>
        protected bool TryGetCachedStream(out MemoryStream cachedStream)
        {
            cachedStream = null;
            // The byte array is wrapped without copying, so every stream returned shares one
            // buffer.
            if (cachedData != null && cachedData.TryGetTarget(out byte[] data))
            {
                cachedStream = new MemoryStream(data);
            }

            return cachedStream != null;
        }

        /// <summary>
        ///     Updates the cached data reference with the content of a stream (<see cref="cachedData"/>),
        ///     <paramref name="toCache"/>.
        /// </summary>
        /// <param name="toCache"></param>
        protected byte[] SetCachedStreamGetContents(Stream toCache)
        {
            if (toCache != null)
            {
                // Copies from the stream's current position to its end; ToArray makes the
                // exact-length array that becomes the weakly held cache and is also returned to
                // the caller, who holds it strongly.
                var newStream = new MemoryStream();
                toCache.CopyTo(newStream);
                var byteArray = newStream.ToArray();

                cachedData = new WeakReference<byte[]>(byteArray);
                return byteArray;
            }
            return null;
        }

        /// <summary>
        ///     Performs an update to internal document data fields (like <see cref="NumPages"/>, 
        ///     <see cref="PageRotations"/>, and <see cref="WidthHeightByPage"/>) based on a cached stream ref passed in.
        /// </summary>
        /// <param name="stream"></param>
        private void PopulateCachedDocumentData(Stream stream)
        {
            // A stream that fails to load gives a null processor, which the inner overload
            // ignores.
            using (var processor = GetDocumentProcessor(stream))
            {
                PopulateCachedDocumentData(processor);
            }
        }

        /// <summary>
        ///     Performs an update to internal document data fields (like <see cref="NumPages"/>, 
        ///     <see cref="PageRotations"/>, and <see cref="WidthHeightByPage"/>) based on the existing PDF file.
        /// </summary>
        public void PopulateCachedDocumentData()
        {
            using (var processor = GetDocumentProcessor())
            {
                PopulateCachedDocumentData(processor);
            }
        }

        /// <summary>
        ///     Performs an update to internal document data fields (like <see cref="NumPages"/>, 
        ///     <see cref="PageRotations"/>, and <see cref="WidthHeightByPage"/>) based on a provided cached processor.
        /// </summary>
        /// <param name="processor"></param>
        private void PopulateCachedDocumentData(DocumentProcessor processor)
        {
            // Nothing changes when the document cannot be loaded.
            if(processor == null || processor.Document == null)
            { 
                return;
            }

            // The page count is not stored while the checksum mismatches, but rotation and size
            // entries are still filled.
            if (!ChecksumMismatch)
            {
                NumPages = processor.Document.Pages.Count;
            }
            for (int i = 1; i < processor.Document.Pages.Count + 1; i++)
            {
                var page = processor.GetPage(i);
                if (page == null)
                {
                    continue;
                }

                // Existing entries are kept, so values from an earlier parse stay until
                // InvalidateCachedDocumentData clears them.
                if (!PageRotations.ContainsKey(i))
                {
                    PageRotations[i] = new PageRotationData
                    {
                        Rotation = page.Rotate,
                        ActualRotation = page.Rotate,
                        RotationFunction = PdfUtils.GenerateTopLeftRectRetrievalFunc(page.Rotate, page.CropBox.Height, page.CropBox.Width),
                        InverseRotationFunction = PdfUtils.GenerateInverseRectRetrievalFunc(page.Rotate, page.CropBox.Height, page.CropBox.Width),
                        TopLeftToBitMiracleRotationFunction = PdfUtils.GenerateTopLeftToBitMiracleRotationFunc(page.Rotate, page.CropBox.Height, page.CropBox.Width),
                    };
                }
                if (!WidthHeightByPage.ContainsKey(i))
                {
                    // Rotations of 90 or 270 swap the crop box sides. Example: a 612 by 792 crop
                    // box with Rotate 90 gives width 792 and height 612; with Rotate 0 it stays
                    // 612 by 792.
                    var width = page.Rotate % 180 == 0 ? page.CropBox.Width : page.CropBox.Height;
                    var height = page.Rotate % 180 == 90 ? page.CropBox.Width : page.CropBox.Height;
                    WidthHeightByPage[i] = (width, height);
                }
            }
        }
    }
}
