/*
 * Stores and loads a project's documents as files in the project folder, which is the settings'
 * ProjectDataPath joined with the project id. Each document id maps to one PDF plus an index file
 * and a table file, and the OCR type adds a suffix to those two names, so one PDF can hold
 * separate index and table files per OCR type. Both SaveDocument overloads write the PDF, then the
 * index bytes, then the tables as JSON wrapped by WriteSerializedString. On any exception they
 * call DeleteDocument and rethrow. ReadDocumentById reverses this: it requires the PDF and treats
 * a missing index or table file as absent data.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.TableDetection;
using QualeZo.Utils;
using ObreLix.Models.DataStorage.Enums;
using ObreLix.Models.DataStorage.Interfaces;
using ObreLix.Models.DataStorage.Serializations;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Path = System.IO.Path;

namespace ObreLix.Models.DataStorage
{
    /// <summary>
    /// Provides Binary data storage implementation
    /// </summary>
    public class BinaryDataStorage : IBinaryDataStorage
    {
        /// <summary>
        /// Supplies ProjectDataPath, the root folder under which GetPathToProject places every
        /// project's files; no other setting is read here.
        /// </summary>
        private readonly IFileStorageSettings storageSettings;

        /// <summary>
        /// Create new instance of binary data storage
        /// </summary>
        /// <param name="_storageSettings">Settings</param>
        public BinaryDataStorage(IFileStorageSettings _storageSettings)
        {
            storageSettings = _storageSettings;
        }

        /// <summary>
        /// Save document to binary pdf
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="projectId">Project where to save document</param>
        public async Task SaveDocument(IPribevioDocument document, string projectId)
        {
            // The save runs on a thread-pool thread; the returned task completes or faults only
            // after the PDF, index and table writes have finished.
            await Task.Run(() =>
            {
                // Any failure below, even after some files are written, falls to the catch. The
                // catch removes the PDF and the index and table files of every OCR type for this
                // id, including files saved earlier for other OCR types, then rethrows the
                // original exception.
                try
                {
                    // Paths for data
                    string documentPath = GetDocumentFilePath(projectId, document.Id);
                    // The OCR type picks the index and table names, e.g. DocumentIntelligence
                    // gives "<id>.di.index" and "<id>.di.table", while the PDF name is the same
                    // for every OCR type.
                    string indexPath = GetIndexFilePath(projectId, document.Id, document.OcrType);
                    string tablePath = GetTableFilePath(projectId, document.Id, document.OcrType);

                    // Document should be available
                    using (var processor = document.GetDocumentProcessor())
                        processor.SaveDocument(documentPath);

                    // Save the path to the document
                    document.FilePath = documentPath;

                    // Save the index
                    IndexCollection indexCollection = document.Indexes;

                    // A null collection writes no index file, and a later read then leaves Indexes
                    // null and IsIndexed false.
                    StoreIndexes(indexPath, indexCollection);

                    // Save the tables
                    Dictionary<int, List<Table>> tables = document.DocumentTables?.Tables;
                    
                    // A null DocumentTables or null Tables skips the table file; reading a missing
                    // table file yields an empty dictionary rather than null.
                    StoreDocumentTables(tablePath, tables);
                }
                catch (Exception)
                {
                    // delete all files in case of any exception
                    DeleteDocument(projectId, document.Id);

                    throw;
                }
            });
        }

        /// <summary>
        /// Save document to binary pdf
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="projectId">Project where to save document</param>
        /// <param name="index">Index file</param>
        /// <param name="tables">Table file</param>
        public void SaveDocument(IDocument document, string projectId, IndexCollection index, Dictionary<int, List<Table>> tables)
        {
            try
            {
                // This overload runs on the caller's thread, names files from the Guid's default
                // hyphenated string, always uses the plain OcrType.None names, and does not set a
                // file path on the document.
                string documentPath = GetDocumentFilePath(projectId, document.Guid.ToString());
                string indexPath = GetIndexFilePath(projectId, document.Guid.ToString(), OcrType.None);
                string tablePath = GetTableFilePath(projectId, document.Guid.ToString(), OcrType.None);

                using (var processor = document.GetDocumentProcessor())
                    processor.SaveDocument(documentPath);

                StoreIndexes(indexPath, index);
                StoreDocumentTables(tablePath, tables);
            }
            catch (Exception)
            {
                // Cleanup uses the same Guid string as the writes, so it matches the same files.
                DeleteDocument(projectId, document.Guid.ToString());

                throw;
            }
        }

        /// <summary>
        /// Save cached document to a new path
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="path">Target path</param>
        public async Task SaveCachedDocument(IPribevioDocument document, string path)
        {
            // The PDF goes to the exact target path, created or truncated. The index and table
            // files sit beside it by swapping ".pdf" for their extension, e.g. "out/a.pdf" gives
            // "out/a.index" and "out/a.table".
            using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                await document.GetCachedStream().CopyToAsync(fileStream);

            using (var fileStream = new FileStream(path.Replace(".pdf", ".index"), FileMode.Create, FileAccess.Write))
            {
                var bytesArray = new IndexForDocument(document.Indexes).Serialize();
                fileStream.Write(new IndexForDocument(document.Indexes).Serialize(), 0, bytesArray.Length);
            }

            // Save the tables
            using (FileStream myStream = new FileStream(path.Replace(".pdf", ".table"), FileMode.Create, FileAccess.Write))
            {
                Dictionary<int, List<Table>> tables = document.DocumentTables?.Tables;

                // Uses the same JSON-in-wrapper format as StoreDocumentTables, so
                // GetDocumentTables can read this file back.
                var json = JsonSerializer.Serialize<List<SerializableTable>>(TableSerializer.Serialize(tables));
                WriteSerializedString(myStream, json);
            }
        }

        /// <summary>
        /// Delete the document pdf from directory
        /// </summary>
        /// <param name="projectId">Project where document exists</param>
        /// <param name="documentId">Document id</param>
        public void DeleteDocument(string projectId, string documentId)
        {
            // Removes the PDF and up to six index and table files (three OCR types times two
            // kinds). DeleteFile skips missing names, so calling this for a partly saved document
            // does not fail on absent files.
            string documentFilePath = GetDocumentFilePath(projectId, documentId);

            DeleteFile(documentFilePath);

            // These three values cover every name the path helpers can produce, since any other
            // OcrType falls into the default branch and gets the same plain names as None.
            OcrType[] values = {OcrType.None, OcrType.DocumentIntelligence, OcrType.VisionApi};

            foreach (OcrType type in values)
            {
                var indexFilePath = GetIndexFilePath(projectId, documentId, type);

                DeleteFile(indexFilePath);

                var tableFilePath = GetTableFilePath(projectId, documentId, type);

                DeleteFile(tableFilePath);
            }
        }

        /// <summary>
        /// Read file by id
        /// </summary>
        /// <param name="projectId">Project where document exists</param>
        /// <param name="id">Document id</param>
        /// <param name="ocrType">Ocr type selected for document</param>
        public async Task<DataStorage.IPribevioDocument> ReadDocumentById(string projectId, string id, OcrType ocrType = OcrType.None) 
        {
            PRIBEVIODocument document = null;

            // The lambda both returns the document and assigns the captured variable; the method
            // returns the captured variable after the await.
            await Task.Run(() =>
            {
                string documentPath = GetDocumentFilePath(projectId, id);

                try
                {
                    // ReadPdf only checks that the PDF exists and builds a document from its path;
                    // the file contents are not read here.
                    document = ReadPdf(documentPath);

                    document.Id = id;
                    // Guid.Parse throws FormatException for an id that is not a GUID string. Like
                    // every failure in this block, it reaches the caller as a plain Exception
                    // whose message holds the original exception text.
                    document.Guid = Guid.Parse(id);

                    // File names follow the requested OCR type, e.g. VisionApi reads
                    // "<id>.vision.index" and "<id>.vision.table". If those were never saved, the
                    // document comes back with null Indexes and an empty table set.
                    document = SetIndexesAndTables(document, GetIndexFilePath(projectId, id, ocrType), GetTableFilePath(projectId, id, ocrType));

                    document.OcrType = ocrType;

                    document.IsIndexed = document.Indexes != null;

                    return document;
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred during execution of ReadDocumentById." + Environment.NewLine + $"{ex}");
                }
            });

            return document;
        }

        /// <summary>
        /// Save project thumbnail in project directory as project id
        /// </summary>
        /// <param name="projectThumbnail">Image thumbnail</param>
        /// <param name="projectId">Project where thumbnail will be saved</param>
        /// <returns>Thumbnail path</returns>
        public async Task<string> SaveProjectThumbnail(Image projectThumbnail, string projectId)
        {
            // Named after the project inside its own folder, e.g. project "p1" gives
            // "<ProjectDataPath>/p1/p1.bmp".
            string thumbnailPath = Path.Combine(GetPathToProject(projectId), $"{projectId}.bmp");

            await Task.Run(() => { projectThumbnail.Save(thumbnailPath); });

            return thumbnailPath;
        }

        #region Private Methods

        /// <summary>
        /// Read the pribevio document by path
        /// </summary>
        /// <param name="path">Path to file</param>
        /// <returns>PRIBEVIO Document object</returns>
        /// <exception cref="InvalidOperationException">File does not exist</exception>
        private PRIBEVIODocument ReadPdf(string path)
        {
            // Returns a document holding only the path and file name, e.g. "root/p1/d1.pdf" gives
            // FileName "d1.pdf". The exception below is the one ReadDocumentById wraps.
            if (File.Exists(path))
            {
                return new PRIBEVIODocument
                {
                    FilePath = path,
                    FileName = Path.GetFileName(path)
                };
            }

            throw new InvalidOperationException("File does not exist");
        }

        /// <summary>
        /// Reads the whole index file into memory and rebuilds the collection through
        /// IndexForDocument, passing the document it belongs to. A missing file gives null, which
        /// ReadDocumentById treats as not indexed.
        /// </summary>
        private IndexCollection ReadIndexes(string path, PRIBEVIODocument doc)
        {
            IndexCollection index = null;
            if (File.Exists(path))
            {
                using (var stream = File.OpenRead(path))
                {
                    // Cast stream into byte[]
                    byte[] buffer = new byte[stream.Length];

                    // Convert.ToInt32 throws OverflowException for a file longer than int.MaxValue
                    // bytes.
                    stream.Read(buffer, 0, Convert.ToInt32(stream.Length));

                    index = IndexForDocument.FromByteArr(buffer, doc).ToIndexCollection();
                }
            }

            return index;
        }

        /// <summary>
        /// File.Create replaces any existing index file at this path. When indexes is null the
        /// method returns before touching the path, so a file already there stays as it was.
        /// </summary>
        private void StoreIndexes(string path, IndexCollection indexes)
        {
            // Skip if there are no indexes
            if (indexes == null)
                return;

            using (var stream = File.Create(path))
            {
                var bytesArray = new IndexForDocument(indexes).Serialize();
                stream.Write(new IndexForDocument(indexes).Serialize(), 0, bytesArray.Length);
            }
        }

        /// <summary>
        /// Starts from an empty dictionary, so a missing table file yields no tables rather than
        /// null. The file must use the layout WriteSerializedString produces.
        /// </summary>
        private Dictionary<int, List<Table>> GetDocumentTables(string path, IPribevioDocument document)
        {
            var tables = new Dictionary<int, List<Table>>();

            if (File.Exists(path))
            {
                using (var stream = File.OpenRead(path))
                {
                    var json = ReadSerializedString(stream);

                    tables = TableSerializer.Deserialize(JsonSerializer.Deserialize<List<SerializableTable>>(json), document);
                }
            }

            return tables;
        }

        /// <summary>
        /// Tables become SerializableTable objects, then JSON, then the wrapped string, replacing
        /// any previous file. Null tables leave an existing file in place.
        /// </summary>
        private void StoreDocumentTables(string path, Dictionary<int, List<Table>> tables)
        {
            // Skip if there are no tables
            if (tables == null)
                return;

            using (FileStream myStream = File.Create(path))
            {
                var json = JsonSerializer.Serialize<List<SerializableTable>>(TableSerializer.Serialize(tables));
                WriteSerializedString(myStream, json);
            }
        }

        /// <summary>
        /// Write a string in the binary layout of a serialized string object
        /// </summary>
        /// <param name="stream">Target stream</param>
        /// <param name="value">String to write</param>
        private static void WriteSerializedString(Stream stream, string value)
        {
            // leaveOpen is true, so disposing the writer flushes without closing the caller's
            // stream. Layout: byte 0, four Int32 values (16 bytes), byte 6, one Int32, the string
            // with BinaryWriter's 7-bit length prefix and UTF-8 bytes, then byte 11.
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                // Header record
                writer.Write((byte)0);
                writer.Write(1);
                writer.Write(-1);
                writer.Write(1);
                writer.Write(0);

                // String record
                writer.Write((byte)6);
                writer.Write(1);
                writer.Write(value);

                // End record
                writer.Write((byte)11);
            }
        }

        /// <summary>
        /// Read a string stored in the binary layout of a serialized string object
        /// </summary>
        /// <param name="stream">Source stream</param>
        /// <returns>Stored string</returns>
        private static string ReadSerializedString(Stream stream)
        {
            // Mirrors WriteSerializedString. It checks the first byte and the byte after the 16
            // header bytes, skips the Int32 before the string, then reads the length-prefixed
            // UTF-8 string. The trailing byte is not read, and a wrong marker byte raises
            // InvalidDataException.
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                if (reader.ReadByte() != 0)
                    throw new InvalidDataException("Unexpected table file format");

                reader.ReadBytes(16);

                if (reader.ReadByte() != 6)
                    throw new InvalidDataException("Unexpected table file format");

                reader.ReadInt32();

                return reader.ReadString();
            }
        }

        private string GetPathToProject(string projectId)
        {
            // E.g. ProjectDataPath "root" and id "p1" give "root/p1" with the platform separator;
            // every path in this class starts here.
            return Path.Combine(storageSettings.ProjectDataPath, projectId);
        }

        /// <summary>
        /// Checking existence first makes removing a never-written file a no-op.
        /// </summary>
        private void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        /// <summary>
        /// Indexes are read first because the IndexController is then seeded with them, and the
        /// tables come from the table file. UseExistingTables is set to true on every load.
        /// </summary>
        private PRIBEVIODocument SetIndexesAndTables(PRIBEVIODocument document, string indexPath, string tablesPath)
        {
            document.Indexes = ReadIndexes(indexPath, document);
            // Both culture arguments are the current thread culture at load time.
            document.IndexController = new IndexController(CultureInfo.CurrentCulture, CultureInfo.CurrentCulture, false, false, false, false);
            document.IndexController.SetIndexFromAppdata(document, document.Indexes);
            document.DocumentTables = new DataStorageDocumentTables(GetDocumentTables(tablesPath, document));
            document.UseExistingTables = true;

            return document;
        }

        private string GetDocumentFilePath(string projectId, string documentId)
        {
            return Path.Combine(GetPathToProject(projectId), $"{documentId}.pdf");
        }

        /// <summary>
        /// For id "d1": VisionApi gives "d1.vision.index", DocumentIntelligence gives
        /// "d1.di.index", and None or any other value gives "d1.index". The save, read and delete
        /// methods all rely on this mapping.
        /// </summary>
        private string GetIndexFilePath(string projectId, string documentId, OcrType ocrType)
        {
            switch (ocrType)
            {
                case OcrType.VisionApi:
                    return Path.Combine(GetPathToProject(projectId), $"{documentId}.vision.index");
                case OcrType.DocumentIntelligence:
                    return Path.Combine(GetPathToProject(projectId), $"{documentId}.di.index");
                case OcrType.None:
                default:
                    return Path.Combine(GetPathToProject(projectId), $"{documentId}.index");
            }
        }

        /// <summary>
        /// Follows the same suffix mapping as GetIndexFilePath with ".table" in place of ".index",
        /// so an index file and its table file always share the OCR suffix.
        /// </summary>
        private string GetTableFilePath(string projectId, string documentId, OcrType ocrType)
        {
            switch (ocrType)
            {
                case OcrType.VisionApi:
                    return Path.Combine(GetPathToProject(projectId), $"{documentId}.vision.table");
                case OcrType.DocumentIntelligence:
                    return Path.Combine(GetPathToProject(projectId), $"{documentId}.di.table");
                case OcrType.None:
                default:
                    return Path.Combine(GetPathToProject(projectId), $"{documentId}.table");
            }
        }

        #endregion
    }
}
