/*
 * Reads a document's embedded file as a stream or as base64 text and checks whether it exists or
 * is missing from the user's location. Also returns legacy embedded files as base64 in bulk, keyed
 * by string.
 */
using QualeZo.Models;
using System.Collections.Generic;
using System.IO;

namespace QualeZo.Interfaces
{
    public interface IEmbeddedFileDeserializer<in TDocument>
        where TDocument : Document
    {
        Stream GetEmbeddedFileStream(TDocument document);

        string GetEmbeddedFileBase64(TDocument document);

        bool HasEmbeddedFiles();

        bool EmbeddedFileIsMissingFromUserLocation(TDocument document);

        bool EmbeddedFileExists(TDocument document);

        Dictionary<string, string> GetLegacyEmbeddedFileBase64Bulk();
    }
}
