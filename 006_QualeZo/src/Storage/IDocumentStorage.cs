/*
 * Declares storage for documents keyed by file name and for document groups, with documents split
 * into found and not-found sets and changes announced through events, including separate ones for
 * remote additions and updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QualeZo.Models;

namespace QualeZo.Storage {
  /// <summary>
  /// Receives the old and the new file name when a document is renamed.
  /// </summary>
  public delegate void DocumentRenamedHandler(string previousFileName, string newFileName);
  public delegate void FoldersChangedHandler();

  /// <summary>
  /// Manages document groups on their own terms, where Find takes a predicate and Rename returns
  /// the group.
  /// </summary>
  public interface IDocumentGroupStorage {
    DocumentGroup Create(string name);

    void CreateMultiple(List<DocumentGroup> groups);

    IEnumerable<DocumentGroup> GetAll();

    DocumentGroup Rename(DocumentGroup group, string name);

    void Delete(DocumentGroup group);

    DocumentGroup Find(Func<DocumentGroup, bool> func);

    event EventHandler DocumentGroupsChanged;
  }

  /// <summary>
  /// Limited to Document subtypes and disposable, so whoever holds it must dispose it.
  /// </summary>
  public interface IDocumentStorage<TDocument> : IDisposable where TDocument : Document {
    /// <summary>
    /// FirstDocumentAdded passes a single document, while the batch events pass every affected
    /// document together.
    /// </summary>
    event EventHandler<TDocument> FirstDocumentAdded;
    event EventHandler<IEnumerable<TDocument>> DocumentsAdded;
    event EventHandler<IEnumerable<TDocument>> DocumentsRemoved;
    event EventHandler<IEnumerable<TDocument>> DocumentsUpdated;
    event EventHandler<IEnumerable<TDocument>> DocumentsAddedRemotely;
    event EventHandler<IEnumerable<TDocument>> DocumentsUpdatedRemotely;
    event EventHandler DocumentGroupsChanged;
    event FoldersChangedHandler FoldersChanged;
    event DocumentRenamedHandler DocumentRenamed;

    IDocumentGroupStorage DocumentGroupStorage { get; }
    bool ContainsDocuments { get; }
    bool SaveNewDocument(TDocument document);

    IEnumerable<TDocument> SaveNewDocuments(IEnumerable<TDocument> documents);

    void UpdateDocumentsAndSave(IEnumerable<TDocument> documents);

    bool ContainsDocument(string fileName);

    bool ContainsNotFoundDocument(string fileName);

    TDocument GetDocument(string fileName);

    TDocument GetNotFoundDocument(string fileName);

    /// <summary>
    /// Try variants report success as a bool and hand the document back through the out parameter.
    /// </summary>
    bool TryGetDocument(string fileName, out TDocument document);

    IEnumerable<TDocument> GetFoundDocuments();

    IEnumerable<TDocument> GetNotFoundDocuments();

    IEnumerable<TDocument> GetAllDocuments();

    Dictionary<string, TDocument> GetDocumentsDictionary();

    bool RenameFileAndSave(TDocument document, string newFileName, bool embeddedMode, string modifiedBy);

    bool TryRemoveDocument(string fileName);

    bool TryGetNotFoundDocument(string fileName, out TDocument document);
    bool TryGetFirstDocument(out TDocument document);
    bool TryGetFirstNotFoundDocument(out TDocument document);

    /// <summary>
    /// Both parameters are optional: the group filter defaults to null and groupResults defaults to
    /// false.
    /// </summary>
    Dictionary<DocumentGroup, List<TDocument>> GetDocumentsByDocumentGroup(
      IEnumerable<DocumentGroup> documentGroupsToFilter = null, 
      bool groupResults = false
    );

    IEnumerable<DocumentGroup> GetAllDocumentGroups();
    IEnumerable<string> GetFileNames();

    void FoldersChangedExternally();

    /// <summary>
    /// Reports the group's document count through documentCount as well as whether the group
    /// exists.
    /// </summary>
    bool DocumentGroupExists(string documentGroupName, out int documentCount);

    bool RemoveDocumentsAndSave(IEnumerable<TDocument> documentsToRemove);

    /// <summary>
    /// Metadata saving is on by default and forced new saving is off by default, and the method
    /// returns a string.
    /// </summary>
    string SaveBinaryDataStream(
      TDocument document,
      Stream stream,
      bool saveMetadata = true,
      bool forceSaveNew = false
    );

    void UpdateAllRelativePaths(string workbookPath);

    TDocument GetFirstAlphabeticalDocument();

    void UnchunkDocuments();

    List<TDocument> GetDocumentsWithSameName(string fileName);
  }
}
