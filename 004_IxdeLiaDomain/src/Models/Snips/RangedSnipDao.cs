/*
 * Abstract snip that adds a name to the base fields. AnswerSnipDao, SnipDao and TableSnipDao
 * derive from it, and LegacyIxdeLiaDao maps lists of these into legacy documents.
 */
using System;
using IxdeLia.Domain.Enums;
using Newtonsoft.Json;

namespace IxdeLia.Domain.Models.Snips
{
    public abstract class RangedSnipDao : BaseSnipDao
    {
        protected RangedSnipDao()
        {
            // used for serialization
        }

        protected RangedSnipDao(Guid id, Guid documentId, SnipType type, string name, int pageNumber, float x1, float x2, float y1, float y2) : base(id, documentId, type, pageNumber, x1, x2, y1, y2)
        {
            Name = name;
        }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }
}
