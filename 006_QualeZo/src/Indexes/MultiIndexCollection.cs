/*
 * Keeps one IndexCollection per document and also exposes five merged lookup views (amounts,
 * amounts without partials, dates, strings and IBANs) that each span every document at once. Add
 * registers the collection and hands each of its inner index dictionaries to the matching view
 * under the same document key, and Remove takes the document out of the registry and all five
 * views. The views store the inner dictionaries by reference, so a lookup reads those dictionary
 * objects as they are at that moment rather than a copy taken at Add.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using QualeZo.Models.Documents;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace QualeZo.Indexes
{
    public class MultiIndexCollection
    {
        //IndexCollections and Indices are two sides of the same coin (dictionary and indices)
        //Therefore we don't use the built-in properties of ConcurrentDictionary (Keys and Values), since this locks the entire dictionary when called
        //The DictionaryIndex objects within the IndexCollection can still be added concurrently by the multiple IndexCollections
        private ConcurrentDictionary<IDocument, IndexCollection> IndexCollections { get; } = new ConcurrentDictionary<IDocument, IndexCollection>();

        public ReadOnlyMultiListDictionary<IDocument, decimal, IndexedLocation> AmountIndices { get; } = new ReadOnlyMultiListDictionary<IDocument, decimal, IndexedLocation>();
        public ReadOnlyMultiListDictionary<IDocument, decimal, IndexedLocation> AmountNoPartialsIndices { get; } = new ReadOnlyMultiListDictionary<IDocument, decimal, IndexedLocation>();
        public ReadOnlyMultiListDictionary<IDocument, DateTime, IndexedLocation> DateTimeIndices { get; } = new ReadOnlyMultiListDictionary<IDocument, DateTime, IndexedLocation>();
        public ReadOnlyMultiListDictionary<IDocument, string, IndexedLocation> StringIndices { get; } = new ReadOnlyMultiListDictionary<IDocument, string, IndexedLocation>();
        public ReadOnlyMultiListDictionary<IDocument, string, IndexedLocation> IbanIndices { get; } = new ReadOnlyMultiListDictionary<IDocument, string, IndexedLocation>();

        /// <summary>
        /// Built anew on each access from every document's collection, so locations repeated across
        /// documents appear once.
        /// </summary>
        public HashSet<IndexedLocation> NotInMainOrientation => new HashSet<IndexedLocation>(IndexCollections.Values.SelectMany(indexCollection => indexCollection.NotInMainOrientation));

        public bool ContainsKey(IDocument doc)
        {
            return IndexCollections.ContainsKey(doc);
        }

        public void Add(IDocument doc, IndexCollection indexCollection)
        {
            // Every step here uses TryAdd, so adding a document twice keeps the first collection
            // everywhere and quietly ignores the second.
            IndexCollections.TryAdd(doc, indexCollection);

            AmountIndices.AddDictionary(doc, indexCollection.AmountIndex.Index);
            AmountNoPartialsIndices.AddDictionary(doc, indexCollection.AmountIndex.NoPartialsIndex);
            DateTimeIndices.AddDictionary(doc, indexCollection.DateIndex.Index);
            StringIndices.AddDictionary(doc, indexCollection.StringIndex.Index);
            IbanIndices.AddDictionary(doc, indexCollection.IbanIndex.Index);
        }

        public void Remove(IDocument doc)
        {
            IndexCollections.TryRemove(doc, out _);

            AmountIndices.RemoveDictionary(doc, out _);
            AmountNoPartialsIndices.RemoveDictionary(doc, out _);
            DateTimeIndices.RemoveDictionary(doc, out _);
            StringIndices.RemoveDictionary(doc, out _);
            IbanIndices.RemoveDictionary(doc, out _);
        }

        public IndexCollection Get(IDocument doc)
        {
            // Throws KeyNotFoundException for a document that was never added or has been removed;
            // ContainsKey can be checked first.
            return IndexCollections[doc];
        }

        public IndexCollection this[IDocument doc]
        {
            get => Get(doc);
        }

        /// <summary>
        /// Returns a snapshot of the documents present at the time of the call.
        /// </summary>
        public IEnumerable<IDocument> Documents { get => IndexCollections.Keys; }
    }
}
