/*
 * Common base for indexes: it holds the index name, the owning IndexCollection, and NeedsDigits
 * and MinLength values that subclasses set. Subclasses implement IndexSentence, which receives a
 * sentence with and without spaces plus the context, and IsEmpty.
 */
using IxdeLia.Index.Processor.Models;

namespace IxdeLia.Index.Processor.Index
{
    public abstract class BaseIndex
    {
        public string Name { get; private set; }

        public int NeedsDigits { get; protected set; }

        public IndexCollection IndexCollection { get; protected set; }

        public int MinLength { get; protected set; } = 1;

        protected BaseIndex(string name, IndexCollection indexCollection)
        {
            Name = name;
            IndexCollection = indexCollection;
        }

        internal abstract void IndexSentence(ref string joinedWithSpace, ref string joinedWithoutSpace, BaseIndexContext context);

        public abstract bool IsEmpty();
    }
}
