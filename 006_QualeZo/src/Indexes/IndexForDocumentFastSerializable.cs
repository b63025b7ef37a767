/*
 * Packs a document's index collection into a MessagePack byte array and restores it. The
 * constructor numbers every location and copies the five indexes in, and ToIndexCollection copies
 * them back out and turns stored ids into locations again. IndexLocationFormatter writes only a
 * location's plain fields, so the serialization callbacks carry the rest. OnBeforeSerialize
 * records Next links and date subtypes as ids, and OnAfterDeserialize rebuilds them from those
 * ids. FromByteArr then attaches the owning document, which is not stored at all.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.Utils;
using MessagePack;
using MessagePack.Formatters;
using MessagePack.Resolvers;

namespace QualeZo.Indexes
{
    /// <summary>
    /// keyAsPropertyName makes each public property travel as a map entry keyed by its name, so
    /// properties can be reordered without breaking stored data, but renaming one does break it.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: true)]
    public class IndexForDocumentFastSerializable : IMessagePackSerializationCallbackReceiver
    {
        public Dictionary<decimal, List<IndexedLocation>> AmountIndex { get; set; } = new Dictionary<decimal, List<IndexedLocation>>();
        public Dictionary<decimal, List<IndexedLocation>> AmountNoPartialsIndex { get; set; } = new Dictionary<decimal, List<IndexedLocation>>();
        public Dictionary<System.DateTime, List<IndexedLocation>> DateIndex { get; set; } = new Dictionary<System.DateTime, List<IndexedLocation>>();
        public Dictionary<string, List<IndexedLocation>> StringIndex { get; set; } = new Dictionary<string, List<IndexedLocation>>();
        public Dictionary<string, List<IndexedLocation>> IbanIndex { get; set; } = new Dictionary<string, List<IndexedLocation>>();

        /// <summary>
        /// Maps a location's SerializationId to the SerializationId of its Next target.
        /// OnBeforeSerialize fills it and OnAfterDeserialize reads it back, because the formatter
        /// does not write Next.
        /// </summary>
        public Dictionary<int, int> NextList { get; set; } = new Dictionary<int, int>();

        /// <summary>
        /// SerializationIds of date locations, grouped by subtype, so that the subtype lost in the
        /// formatter's base-type output can be restored after reading.
        /// </summary>
        public HashSet<int> EuropeanDates { get; set; } = new HashSet<int>();
        public HashSet<int> AmericanDates { get; set; } = new HashSet<int>();
        public HashSet<int> WrittenMonthDates { get; set; } = new HashSet<int>();

        /// <summary>
        /// Ids of locations flagged as not in the main orientation, kept as ids because the
        /// formatter writes no object references.
        /// </summary>
        public HashSet<int> NotInMainOrientationIds { get; set; } = new HashSet<int>();

        [SerializationConstructor]
        public IndexForDocumentFastSerializable() { }

        public IndexForDocumentFastSerializable(IndexCollection indexCollection)
        {
            // Ids must be assigned before the off-orientation set is mapped to ids below,
            // otherwise its entries would carry whatever SerializationId they had before.
            AddSerializationIds(indexCollection);
            IndexUtils.CopyIndex(indexCollection.AmountIndex.Index, AmountIndex);
            IndexUtils.CopyIndex(indexCollection.AmountIndex.NoPartialsIndex, AmountNoPartialsIndex);
            IndexUtils.CopyIndex(indexCollection.DateIndex.Index, DateIndex);
            IndexUtils.CopyIndex(indexCollection.StringIndex.Index, StringIndex);
            IndexUtils.CopyIndex(indexCollection.IbanIndex.Index, IbanIndex);
            NotInMainOrientationIds = MapNotInMainOrientationIndexesToIds(indexCollection.NotInMainOrientation);
        }

        /// <summary>
        /// Copies the index lists as they stand, so it relies on OnAfterDeserialize having already
        /// rebuilt Next links and date subtypes.
        /// </summary>
        public IndexCollection ToIndexCollection()
        {
            var indexCollection = new IndexCollection();
            IndexUtils.CopyIndex(AmountIndex, indexCollection.AmountIndex.Index);
            IndexUtils.CopyIndex(AmountNoPartialsIndex, indexCollection.AmountIndex.NoPartialsIndex);
            IndexUtils.CopyIndex(DateIndex, indexCollection.DateIndex.Index);
            IndexUtils.CopyIndex(StringIndex, indexCollection.StringIndex.Index);
            IndexUtils.CopyIndex(IbanIndex, indexCollection.IbanIndex.Index);
            // Needs the copied lists in place first, because ids are resolved by searching
            // indexCollection's locations.
            indexCollection.NotInMainOrientation = MapNotInMainOrientationIdsToIndexes(NotInMainOrientationIds, indexCollection);
            return indexCollection;
        }

        /// <summary>
        /// Yields the five indexes one after another with no deduplication, so a location listed
        /// under several keys or indexes appears once per listing.
        /// </summary>
        public IEnumerable<IndexedLocation> GetAllLocations()
        {
            return AmountIndex.SelectMany(kvp => kvp.Value)
                .Concat(AmountNoPartialsIndex.SelectMany(kvp => kvp.Value))
                .Concat(DateIndex.SelectMany(kvp => kvp.Value))
                .Concat(StringIndex.SelectMany(kvp => kvp.Value))
                .Concat(IbanIndex.SelectMany(kvp => kvp.Value));
        }

        /// <summary>
        /// Numbers locations 1, 2, 3 and so on in the order the collection enumerates them, so 0 is
        /// never an assigned id. An instance met twice keeps the later number.
        /// </summary>
        private void AddSerializationIds(IndexCollection indexCollection)
        {
            var currId = 1;
            foreach (var location in indexCollection.GetAllLocations())
                location.SerializationId = currId++;
        }

        private HashSet<IndexedLocation> MapNotInMainOrientationIdsToIndexes(HashSet<int> notInMainOrientationIds, IndexCollection indexCollection)
        {
            var notInMainOrientation = new HashSet<IndexedLocation>();
            foreach (var id in notInMainOrientationIds)
            {
                // Each id triggers a fresh full scan of all locations and the first match wins.
                // Ids with no matching location are dropped without error.
                var location = indexCollection.GetAllLocations().FirstOrDefault(loc => loc.SerializationId == id);
                if (location != null)
                    notInMainOrientation.Add(location);
            }
            return notInMainOrientation;
        }

        private HashSet<int> MapNotInMainOrientationIndexesToIds(HashSet<IndexedLocation> notInMainOrientation)
        {
            return new HashSet<int>(notInMainOrientation.Select(location => location.SerializationId));
        }

        /// <summary>
        /// The formatter does not write Document, so every restored location must be pointed at the
        /// document here after deserialization.
        /// </summary>
        private void SetDocument(QualeZo.Models.Document doc)
        {
            foreach (var loc in GetAllLocations())
                loc.Document = doc;
        }

        /// <summary>
        /// Each location comes back as a separate base IndexedLocation. Rebuild Next links first,
        /// then swap the date entries for their subtypes and resolve the Next links again.
        /// </summary>
        public void OnAfterDeserialize()
        {
            // If the same id appears in several lists, the instance enumerated last is the one
            // kept here, and it is the only one that receives the Next link.
            var locDict = new Dictionary<int, IndexedLocation>();
            foreach (var loc in GetAllLocations())
                locDict[loc.SerializationId] = loc;
            // Throws KeyNotFoundException if either id in a pair has no location, so NextList may
            // only refer to ids present in the indexes.
            foreach (var kvp in NextList)
                locDict[kvp.Key].Next = locDict[kvp.Value];

            // Despite its name, this set holds locations compared with IndexedLocation's own
            // equality, and any Next target not found in it is cleared.
            var existingSerializationIds = new HashSet<IndexedLocation>(GetAllLocations());
            foreach (var loc in GetAllLocations())
                if (loc.Next != null && !existingSerializationIds.Contains(loc.Next))
                    loc.Next = null;
            
            // Restore Dates
            var dateDictionary = new Dictionary<int, (System.DateTime, IndexedLocation)>();
            // Maps each date location's id to its date key and instance. Add throws if two date
            // entries share an id.
            foreach (var kvp in DateIndex)
                foreach (var loc in kvp.Value)
                    dateDictionary.Add(loc.SerializationId, (kvp.Key, loc));
            // Every id in the three date sets must exist in DateIndex, otherwise the lookup throws
            // KeyNotFoundException.
            foreach (var serializationId in EuropeanDates)
            {
                var dateKeyPair = dateDictionary[serializationId];
                DateIndex[dateKeyPair.Item1].Remove(dateKeyPair.Item2);
                // The replacement is built from the old location and goes to the end of the list,
                // so the order inside that date's list changes. Next links that point at the old
                // instance still point to it until they are resolved again below.
                DateIndex[dateKeyPair.Item1].Add(new IndexedEuropeanDateLocation(dateKeyPair.Item2));
            }
            foreach (var serializationId in AmericanDates)
            {
                var dateKeyPair = dateDictionary[serializationId];
                DateIndex[dateKeyPair.Item1].Remove(dateKeyPair.Item2);
                DateIndex[dateKeyPair.Item1].Add(new IndexedAmericanDateLocation(dateKeyPair.Item2));
            }
            foreach (var serializationId in WrittenMonthDates)
            {
                var dateKeyPair = dateDictionary[serializationId];
                DateIndex[dateKeyPair.Item1].Remove(dateKeyPair.Item2);
                DateIndex[dateKeyPair.Item1].Add(new IndexedWrittenMonthDateLocation(dateKeyPair.Item2));
            }
            // Resolve Next links again so they point at the rebuilt date locations.
            foreach (var loc in GetAllLocations())
                locDict[loc.SerializationId] = loc;
            foreach (var kvp in NextList)
                locDict[kvp.Key].Next = locDict[kvp.Value];
        }

        /// <summary>
        /// Turns object links and subtypes into ids before writing. The collections are not cleared
        /// first, so entries from an earlier call remain, and NextList keeps only the latest target
        /// per key.
        /// </summary>
        public void OnBeforeSerialize()
        {
            // Stores Next by the ids the constructor assigned, so the target must also sit in one
            // of the indexes for OnAfterDeserialize to find it.
            foreach (var loc in GetAllLocations())
                if (loc.Next != null)
                    NextList[loc.SerializationId] = loc.Next.SerializationId;

            // The subtype checks run in this order. A location matching none of them is restored
            // as a plain location.
            foreach (var loc in DateIndex.SelectMany(kvp => kvp.Value))
            {
                if (loc is IndexedAmericanDateLocation)
                    AmericanDates.Add(loc.SerializationId);
                else if (loc is IndexedEuropeanDateLocation)
                    EuropeanDates.Add(loc.SerializationId);
                else if (loc is IndexedWrittenMonthDateLocation)
                    WrittenMonthDates.Add(loc.SerializationId);
            }
        }

        /// <summary>
        /// MessagePack calls OnBeforeSerialize during this call, because the class implements
        /// IMessagePackSerializationCallbackReceiver.
        /// </summary>
        public Byte[] Serialize()
        {
            var options = GetSerializerOptions();
            return MessagePackSerializer.Serialize(this, options);
        }

        /// <summary>
        /// OnAfterDeserialize has already run inside Deserialize, so the document is also attached
        /// to the rebuilt date locations.
        /// </summary>
        public static IndexForDocumentFastSerializable FromByteArr(Byte[] serialized, QualeZo.Models.Document doc)
        {
            var options = GetSerializerOptions();
            var index = MessagePackSerializer.Deserialize<IndexForDocumentFastSerializable>(serialized, options);
            index.SetDocument(doc);
            return index;
        }

        private static MessagePackSerializerOptions GetSerializerOptions()
        {
            // Serialize and FromByteArr share these options, so data can only be read back with
            // LZ4 block-array compression and this same resolver.
            return MessagePackSerializerOptions.Standard
                    .WithCompression(MessagePackCompression.Lz4BlockArray)
                    .WithResolver(CreateResolver());
        }

        private static IFormatterResolver CreateResolver()
        {
            // IndexLocationFormatter comes first, so it handles every IndexedLocation.
            // NativeDateTimeResolver writes DateTime keys in .NET's binary form, which keeps
            // DateTimeKind, and StandardResolver handles everything else.
            var resolver = CompositeResolver.Create(
                                    new IMessagePackFormatter[] { IndexLocationFormatter.Instance },
                                    new IFormatterResolver[] { NativeDateTimeResolver.Instance, StandardResolver.Instance });
            return resolver;
        }
    }
}
