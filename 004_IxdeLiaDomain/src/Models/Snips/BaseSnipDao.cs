/*
 * Abstract root of the current-format snips. It holds the id, the owning document, the type, the
 * page and the rectangle corners under fixed JSON names. Concrete subclasses set Type in their
 * constructors, and only SnipDao lets the caller choose it. LegacyIxdeLiaDao uses DocumentId to
 * place comment and ranged snips under their documents.
 */
using System;
using IxdeLia.Domain.Enums;
using Newtonsoft.Json;

namespace IxdeLia.Domain.Models.Snips
{
    public abstract class BaseSnipDao : IDao
    {
        protected BaseSnipDao()
        {
            // used for serialization
        }

        /// <summary>
        /// Does not check that x1 &lt;= x2 or y1 &lt;= y2. Point snips pass the same value for both
        /// corners.
        /// </summary>
        protected BaseSnipDao(Guid id, Guid documentId, SnipType type, int pageNumber, float x1, float x2, float y1, float y2)
        {
            Id = id;
            DocumentId = documentId;
            Type = type;
            PageNumber = pageNumber;
            X1 = x1;
            X2 = x2;
            Y1 = y1;
            Y2 = y2;
        }

        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "documentId")]
        public Guid DocumentId { get; set; }

        [JsonProperty(PropertyName = "pageNumber")]
        public int PageNumber { get; set; }

        [JsonProperty(PropertyName = "type")]
        public SnipType Type { get; set; }

        [JsonProperty(PropertyName = "x1")]
        public float X1 { get; set; }

        [JsonProperty(PropertyName = "x2")]
        public float X2 { get; set; }

        [JsonProperty(PropertyName = "y1")]
        public float Y1 { get; set; }

        [JsonProperty(PropertyName = "y2")]
        public float Y2 { get; set; }
    }
}
