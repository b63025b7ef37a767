/*
 * Bundles one document's four typed indexes, each created with a back-reference to this
 * collection, and exposes them by name and as one list so emptiness checks can cover them
 * together. The shared orientation set starts empty and is filled and pruned by other code.
 */
using System.Collections.Generic;
using System.Linq;
using IxdeLia.Index.Processor.Index;

namespace IxdeLia.Index.Processor.Models
{
    public class IndexCollection
    {
        public StringIndex StringIndex { get; set; }
        public AmountIndex AmountIndex { get; set; }
        public DateIndex DateIndex { get; set; }
        public IbanIndex IbanIndex { get; set; }
        public List<BaseIndex> Indexes { get; private set; }
        public HashSet<IndexedLocation> NotInMainOrientation { get; set; } // Locations where the text orientation differs from the document's orientation
        public IndexCollection()
        {
            StringIndex = new StringIndex(this);
            AmountIndex = new AmountIndex(this);
            DateIndex = new DateIndex(this);
            IbanIndex = new IbanIndex(this);
            Indexes = new List<BaseIndex> { StringIndex, AmountIndex, DateIndex, IbanIndex };
            NotInMainOrientation = new HashSet<IndexedLocation>();
        }
        public bool IsNotEmpty()
        {
            return !IsEmpty();
        }
        public bool IsEmpty()
        {
            // True only when every index reports empty, so a single non-empty index among the four
            // makes the collection non-empty.
            return Indexes.All(i => i.IsEmpty());
        }
    }
}
