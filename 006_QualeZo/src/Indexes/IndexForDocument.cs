/*
 * Converts a document's IndexCollection into a MessagePack-serializable snapshot and back.
 * Construction numbers every location in the source collection, copies the five dictionaries into
 * SerializableIndexedLocation copies, and turns the not-in-main-orientation set into ids. Because
 * Next links and date subtypes cannot travel as object references, OnBeforeSerialize flattens them
 * into NextList and three id sets, and OnAfterDeserialize rebuilds them from those ids. Serialize
 * and FromByteArr must use the same compression and resolver. FromByteArr then gives every
 * location the caller's Document, and ToIndexCollection turns the snapshot back into live
 * IndexedLocation objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using MessagePack;
using MessagePack.Resolvers;

namespace QualeZo.Indexes
{
    /// <summary>
    /// With keys taken from property names, every public property below is written under its own
    /// name. Each location is tied to the others only through its SerializationId.
    /// </summary>
    [MessagePackObject(true)]
    public class IndexForDocument : IMessagePackSerializationCallbackReceiver
    {
        public Dictionary<decimal, List<SerializableIndexedLocation>> AmountIndex { get; set; } = new();
        public Dictionary<decimal, List<SerializableIndexedLocation>> AmountNoPartialsIndex { get; set; } = new();
        public Dictionary<DateTime, List<SerializableIndexedLocation>> DateIndex { get; set; } = new();
        public Dictionary<string, List<SerializableIndexedLocation>> StringIndex { get; set; } = new();
        public Dictionary<string, List<SerializableIndexedLocation>> IbanIndex { get; set; } = new();
        /// <summary>
        /// Maps a location's SerializationId to the SerializationId of its Next. OnBeforeSerialize
        /// writes entries by key into whatever this dictionary already holds, and nothing here
        /// clears it.
        /// </summary>
        public Dictionary<int, int> NextList { get; set; } = new();
        /// <summary>
        /// Each of the three sets holds the ids of DateIndex locations of one date subtype, so that
        /// subtype can be restored after deserialization.
        /// </summary>
        public HashSet<int> EuropeanDates { get; set; } = new();
        public HashSet<int> AmericanDates { get; set; } = new();
        public HashSet<int> WrittenMonthDates { get; set; } = new();
        /// <summary>
        /// Stores ids, not locations, so the set survives serialization. ToIndexCollection maps the
        /// ids back to locations.
        /// </summary>
        public HashSet<int> NotInMainOrientationIds { get; set; } = new();
        
        /// <summary>
        /// Used by MessagePack when deserializing, so the properties start out as the empty
        /// collections from their initializers.
        /// </summary>
        [SerializationConstructor]
        public IndexForDocument()
        {
        }
        
        public IndexForDocument(IndexCollection indexCollection)
        {
            AddSerializationIds(indexCollection);
            
            CopyIndex(indexCollection.AmountIndex.Index, AmountIndex);
            CopyIndex(indexCollection.AmountIndex.NoPartialsIndex, AmountNoPartialsIndex);
            CopyIndex(indexCollection.DateIndex.Index, DateIndex);
            CopyIndex(indexCollection.StringIndex.Index, StringIndex);
            CopyIndex(indexCollection.IbanIndex.Index, IbanIndex);

            // Works because the ids were written onto the same IndexedLocation objects that
            // NotInMainOrientation holds.
            NotInMainOrientationIds = MapNotInMainOrientationIndexesToIds(indexCollection.NotInMainOrientation);
        }
        
        /// <summary>
        /// Each dictionary gets fresh IndexedLocation objects, and Next links are restored only
        /// between locations in the same dictionary.
        /// </summary>
        public IndexCollection ToIndexCollection()
        {
            IndexCollection indexCollection = new IndexCollection();

            CopyIndex(AmountIndex, indexCollection.AmountIndex.Index);
            CopyIndex(AmountNoPartialsIndex, indexCollection.AmountIndex.NoPartialsIndex);
            CopyIndex(DateIndex, indexCollection.DateIndex.Index);
            CopyIndex(StringIndex, indexCollection.StringIndex.Index);
            CopyIndex(IbanIndex, indexCollection.IbanIndex.Index);
            
            // Must come after the copies, since the lookup searches the new collection's locations
            // by the ids they carried over.
            indexCollection.NotInMainOrientation = MapNotInMainOrientationIdsToIndexes(NotInMainOrientationIds, indexCollection);

            return indexCollection;
        }
        
        /// <summary>
        /// Yields locations lazily in the fixed order Amount, AmountNoPartials, Date, String, Iban.
        /// It does not remove duplicates, so a location listed under two keys appears twice.
        /// </summary>
        public IEnumerable<SerializableIndexedLocation> GetAllLocations()
        {
            return AmountIndex.SelectMany(kvp => kvp.Value)
                .Concat(AmountNoPartialsIndex.SelectMany(kvp => kvp.Value))
                .Concat(DateIndex.SelectMany(kvp => kvp.Value))
                .Concat(StringIndex.SelectMany(kvp => kvp.Value))
                .Concat(IbanIndex.SelectMany(kvp => kvp.Value));
        }
        
        private void AddSerializationIds(IndexCollection indexCollection)
        {
            // Ids start at 1 and rise by one per location, in the order
            // IndexCollection.GetAllLocations yields them.
            var serializationId = 1;
            foreach (var indexedLocation in indexCollection.GetAllLocations())
            {
                indexedLocation.SerializationId = serializationId++;
            }
        }
        
        private HashSet<IndexedLocation> MapNotInMainOrientationIdsToIndexes(HashSet<int> notInMainOrientationIds, 
            IndexCollection indexCollection)
        {
            var indexes = new HashSet<IndexedLocation>();
            foreach (var id in notInMainOrientationIds)
            {
                // Walks the whole location sequence again for every id, so the cost grows with ids
                // times locations. The first match wins, and an id with no match is left out.
                var indexedLocation = indexCollection.GetAllLocations().FirstOrDefault(loc => loc.SerializationId == id);
                if (indexedLocation != null)
                {
                    indexes.Add(indexedLocation);
                }
            }

            return indexes;
        }
        
        /// <summary>
        /// Duplicate ids collapse to one entry because the result is a HashSet.
        /// </summary>
        private HashSet<int> MapNotInMainOrientationIndexesToIds(HashSet<IndexedLocation> notInMainOrientation)
        {
            return new HashSet<int>(notInMainOrientation.Select(location => location.SerializationId));
        }
        
        /// <summary>
        /// Touches every location in the five dictionaries, including the date wrappers created
        /// during deserialization.
        /// </summary>
        private void SetDocument(Document doc)
        {
            foreach (var indexLoc in GetAllLocations())
            {
                indexLoc.Document = doc;
            }
        }

        /// <summary>
        /// Only links whose two ids are both inside this one dictionary are restored, so a Next
        /// that pointed into another dictionary is not rebuilt here. If two locations share an id,
        /// the later one in the sequence wins the map slot.
        /// </summary>
        private void RelinkNext<T>(Dictionary<T, List<SerializableIndexedLocation>> index)
        {
            Dictionary<int, SerializableIndexedLocation> locationsById = new();
            foreach (SerializableIndexedLocation location in index.SelectMany(kvp => kvp.Value))
            {
                locationsById[location.SerializationId] = location;
            }
            // For example, the entry 7→9 sets Next on location 7 to location 9 only when this
            // dictionary holds both 7 and 9. Otherwise the entry is skipped without error.
            foreach (KeyValuePair<int,int> currIdToNext in NextList)
            {
                if (locationsById.TryGetValue(currIdToNext.Key, out var current) &&
                    locationsById.TryGetValue(currIdToNext.Value, out var next))
                {
                    current.Next = next;
                }
            }
        }

        /// <summary>
        /// Runs after MessagePack has filled the properties, so every location in the five
        /// dictionaries already has its SerializationId. Next links are rebuilt from NextList by
        /// id within each dictionary, and a link whose ids are not both in that dictionary is
        /// skipped.
        /// </summary>
        public void OnAfterDeserialize()
        {
            // Re-constructs the Next/Previous field that is set in the Index, since you cannot cyclic-serialize with msgpack 
            RelinkNext(AmountIndex);
            // Each call builds its own id map, which is what keeps every relink inside a single
            // dictionary.
            RelinkNext(AmountNoPartialsIndex);
            RelinkNext(DateIndex);
            RelinkNext(StringIndex);
            RelinkNext(IbanIndex);
            
            // Clear Next references that point to locations outside this index
            
            var allLocationsHashSet = new HashSet<SerializableIndexedLocation>(GetAllLocations());
            // Any Next pointing at an object outside the five dictionaries is set to null. This
            // leaves only links to locations that the snapshot actually holds.
            foreach (var location in GetAllLocations())
            {
                if (location.Next != null && !allLocationsHashSet.Contains(location.Next))
                {
                    location.Next = null;
                }
            }
            
            // Re-construct the parsed date information:
            Dictionary<int, (DateTime, SerializableIndexedLocation)> idToDateAndIndexedDateLocation = new ();
            foreach (KeyValuePair<DateTime, List<SerializableIndexedLocation>> dateAndLocations in DateIndex)
            {
                foreach (SerializableIndexedLocation indexLoc in dateAndLocations.Value)
                {
                    // Add throws if two DateIndex locations share a SerializationId, and the loops
                    // below throw if an id in the three sets is missing from DateIndex.
                    idToDateAndIndexedDateLocation.Add(indexLoc.SerializationId, (dateAndLocations.Key, indexLoc));
                }
            }
            
            foreach (int id in EuropeanDates)
            {
                (DateTime dateTime, SerializableIndexedLocation indexedLocation) = idToDateAndIndexedDateLocation[id];

                // The wrapper replaces the plain location under the same date key, but it lands at
                // the end of that key's list, so the order within the list can change.
                DateIndex[dateTime].Remove(indexedLocation);
                DateIndex[dateTime].Add(new SerializableIndexedEuropeanDateLocation(indexedLocation));
            }
            
            foreach (int id in AmericanDates)
            {
                (DateTime dateTime, SerializableIndexedLocation indexedLocation) = idToDateAndIndexedDateLocation[id];

                DateIndex[dateTime].Remove(indexedLocation);
                DateIndex[dateTime].Add(new SerializableIndexedAmericanDateLocation(indexedLocation));
            }
            
            foreach (int id in WrittenMonthDates)
            {
                (DateTime dateTime, SerializableIndexedLocation indexedLocation) = idToDateAndIndexedDateLocation[id];

                DateIndex[dateTime].Remove(indexedLocation);
                DateIndex[dateTime].Add(new SerializableIndexedWrittenMonthDateLocation(indexedLocation));
            }

            // The wrappers keep their ids, so relinking the date index again points the Next
            // links at them instead of the replaced locations.
            RelinkNext(DateIndex);
        }

        public void OnBeforeSerialize()
        {
            // Creates the NextList, which contains the serialization Id of each index
            // and the serialization id of its next index.
            // Needed since cyclic-serializing is not possible with msgpack.
            foreach (SerializableIndexedLocation indexedLocation in GetAllLocations())
            {
                // Locations without a Next get no entry, so after deserialization their Next stays
                // unset by RelinkNext.
                if (indexedLocation.Next != null)
                {
                    NextList[indexedLocation.SerializationId] = indexedLocation.Next.SerializationId;
                }
            }
            
            // Record the serialization ids of each kind of date location
            foreach (var currLocation in DateIndex.SelectMany(kvp => kvp.Value))
            {
                // Locations of any other type are recorded in none of the sets and come back as
                // plain SerializableIndexedLocation.
                switch (currLocation)
                {
                    case SerializableIndexedAmericanDateLocation:
                        AmericanDates.Add(currLocation.SerializationId);
                        break;
                    case SerializableIndexedEuropeanDateLocation:
                        EuropeanDates.Add(currLocation.SerializationId);
                        break;
                    case SerializableIndexedWrittenMonthDateLocation:
                        WrittenMonthDates.Add(currLocation.SerializationId);
                        break;
                }
            }
        }

        public byte[] Serialize()
        {
            // LZ4 block-array compression is applied to the MessagePack bytes, so the output can
            // only be read with options that use the same compression.
            var serializerOptions = MessagePackSerializerOptions.Standard
                .WithCompression(MessagePackCompression.Lz4BlockArray)
                .WithResolver(CreateResolver());
            byte[] serialized = MessagePackSerializer.Serialize(this, serializerOptions);

            return serialized;
        }

        /// <summary>
        /// Deserialize calls OnAfterDeserialize, so Next links and date subtypes are rebuilt before
        /// the Document is set.
        /// </summary>
        public static IndexForDocument FromByteArr(byte[] serialized, Document doc)
        {
            var serializerOptions = MessagePackSerializerOptions.Standard
                .WithCompression(MessagePackCompression.Lz4BlockArray)
                .WithResolver(CreateResolver());
            IndexForDocument deserialized = MessagePackSerializer.Deserialize<IndexForDocument>(serialized, serializerOptions);
            // Every location, including the date wrappers, gets the given doc, replacing whatever
            // Document deserialization left on it.
            deserialized.SetDocument(doc);

            return deserialized;
        }

        /// <summary>
        /// NativeDateTimeResolver is listed first so DateTime values, including the DateIndex keys,
        /// use its native format. StandardResolver handles every other type.
        /// </summary>
        private static IFormatterResolver CreateResolver()
        {
            var resolver = CompositeResolver.Create(
                NativeDateTimeResolver.Instance, // Resolver for DateTime support
                StandardResolver.Instance // Fallback to the built-in default resolver
            );
            return resolver;
        }
        
        /// <summary>
        /// Copies the document, page, geometry, index type, Text, SerializationId and Angle, but
        /// not Next, which CopyIndex links afterwards. The date subtype is kept by wrapping the
        /// copy.
        /// </summary>
        private static SerializableIndexedLocation ConvertToSerializableIndexedLocation(IndexedLocation location)
        {
            SerializableIndexedLocation serializableLocation = new(
                location.Document, location.PageNumber, location.Left, location.Top, location.Width, location.Height,
                location.IndexType)
            {
                Text = location.Text,
                SerializationId = location.SerializationId,
                Angle = location.Angle
            };

            // Each date subtype is matched to its serializable counterpart. Any other location is
            // returned as the plain copy.
            switch (location)
            {
                case IndexedAmericanDateLocation:
                    return new SerializableIndexedAmericanDateLocation(serializableLocation);
                case IndexedEuropeanDateLocation:
                    return new SerializableIndexedEuropeanDateLocation(serializableLocation);
                case IndexedWrittenMonthDateLocation:
                    return new SerializableIndexedWrittenMonthDateLocation(serializableLocation);
                default:
                    return serializableLocation;
            }
        }

        /// <summary>
        /// The mirror of ConvertToSerializableIndexedLocation. It rebuilds the live location type
        /// and keeps the SerializationId, so ids still match after the round trip.
        /// </summary>
        private static IndexedLocation ConvertToNonSerializableIndexedLocation(SerializableIndexedLocation location)
        {
            IndexedLocation nonSerializedLocation = new(
                location.Document, location.PageNumber, location.Left, location.Top, location.Width, location.Height,
                location.IndexType)
            {
                Text = location.Text,
                SerializationId = location.SerializationId,
                Angle = location.Angle
            };

            switch (location)
            {
                case SerializableIndexedAmericanDateLocation:
                    return new IndexedAmericanDateLocation(nonSerializedLocation);
                case SerializableIndexedEuropeanDateLocation:
                    return new IndexedEuropeanDateLocation(nonSerializedLocation);
                case SerializableIndexedWrittenMonthDateLocation:
                    return new IndexedWrittenMonthDateLocation(nonSerializedLocation);
                default:
                    return nonSerializedLocation;
            }
        }

        /// <summary>
        /// Copies the contents of the dictionary of type <see cref="IndexedLocation"/> to a dictionary of type <see cref="SerializableIndexedLocation"/>, and vice versa.
        /// Also sets the <see cref="IndexedLocation.Next"/> member on the copies, linking them to the copied next locations. 
        /// </summary>
        private static void CopyIndex<T>(
            IDictionary<T, List<IndexedLocation>> fromIndex,
            IDictionary<T, List<SerializableIndexedLocation>> toIndex)
        {
            // One map holds the source's original Next links and the other maps each source
            // location to its copy. They are kept apart because copies can only be linked once
            // every copy exists.
            var nextIndexedLocations = new Dictionary<IndexedLocation, IndexedLocation>();
            var allLocations = new Dictionary<IndexedLocation, SerializableIndexedLocation>();
            
            foreach (KeyValuePair<T, List<IndexedLocation>> kvp in fromIndex)
            {
                foreach (IndexedLocation indexedLoc in kvp.Value)
                {
                    if (indexedLoc.Next != null)
                    {
                        // Add throws if the same location object appears twice in fromIndex, for
                        // example under two keys. The Add on allLocations does the same.
                        nextIndexedLocations.Add(indexedLoc, indexedLoc.Next);
                    }
                    
                    SerializableIndexedLocation serializableIndexedLoc = ConvertToSerializableIndexedLocation(indexedLoc);
                    
                    toIndex.UpsertElement(kvp.Key, serializableIndexedLoc);
                    allLocations.Add(indexedLoc, serializableIndexedLoc);
                }
            }

            foreach (var currIndexedLocation in nextIndexedLocations)
            {
                // For example, if A.Next is B and both are in fromIndex, A's copy gets B's copy as
                // Next. If B is in another dictionary, A's copy keeps no Next.
                if (allLocations.ContainsKey(currIndexedLocation.Key) && allLocations.ContainsKey(currIndexedLocation.Value))
                {
                    allLocations[currIndexedLocation.Key].Next = allLocations[currIndexedLocation.Value];
                }
            }
        }

        /// <inheritdoc cref="CopyIndex{T}(IDictionary{T, List{IndexedLocation}}, IDictionary{T, List{SerializableIndexedLocation}})"/>
        private static void CopyIndex<T>(
            IDictionary<T, List<SerializableIndexedLocation>> fromIndex,
            IDictionary<T, List<IndexedLocation>> toIndex)
        {
            // Same two-pass scheme as the other overload, run in the serializable-to-live
            // direction.
            var nextIndexedLocations = new Dictionary<SerializableIndexedLocation, SerializableIndexedLocation>();
            var allLocations = new Dictionary<SerializableIndexedLocation, IndexedLocation>();
            
            foreach (KeyValuePair<T, List<SerializableIndexedLocation>> kvp in fromIndex)
            {
                foreach (SerializableIndexedLocation indexedLoc in kvp.Value)
                {
                    if (indexedLoc.Next != null)
                    {
                        nextIndexedLocations.Add(indexedLoc, indexedLoc.Next);
                    }
                    
                    IndexedLocation convertedIndexedLoc = ConvertToNonSerializableIndexedLocation(indexedLoc);
                    
                    toIndex.UpsertElement(kvp.Key, convertedIndexedLoc);
                    allLocations.Add(indexedLoc, convertedIndexedLoc);
                }
            }

            // A Next that targets a location outside this dictionary is dropped, matching how
            // RelinkNext limits links to one dictionary.
            foreach (var currIndexedLocation in nextIndexedLocations)
            {
                if (allLocations.ContainsKey(currIndexedLocation.Key) && allLocations.ContainsKey(currIndexedLocation.Value))
                {
                    allLocations[currIndexedLocation.Key].Next = allLocations[currIndexedLocation.Value];
                }
            }
        }
    }
}
