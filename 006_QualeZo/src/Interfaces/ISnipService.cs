/*
 * Declares access to snips: listing all range snips or those of one file, counting per file,
 * updating file names, deleting, updating metadata, filtering by type and getting the selection.
 * SnipCountChanged uses the delegate declared below.
 */
using System.Collections.Generic;
using QualeZo.Models;
using QualeZo.Models.Snips;

namespace QualeZo.Interfaces
{
    public interface ISnipService
    {
        event SnipCountChangedHandler SnipCountChanged;
        IList<Snip> GetAllRangeSnips();
        IList<Snip> GetAllRangeSnips(string forFileName);
        int GetNumberOfSnipsForDocument(string fileName);
        void UpdateSnipFilenames(string previousFileName, string newFileName);
        void Delete(Snip snip, bool allowUndo, bool clearRangeContent);
        void UpdateSnipMetaData(Snip snip);
        IList<T> GetSnipsOfType<T>() where T : Snip;
        List<Snip> GetSelectedSnips();
    }

    public delegate void SnipCountChangedHandler(SnipCountChangedArgs args);
}
