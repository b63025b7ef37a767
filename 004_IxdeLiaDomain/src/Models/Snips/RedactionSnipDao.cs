/*
 * Rectangle redaction with no fields beyond the base ones, Type always SnipType.Redaction. It
 * derives from BaseSnipDao, not RangedSnipDao, so it has no name.
 */
using System;
using IxdeLia.Domain.Enums;
using Newtonsoft.Json;

namespace IxdeLia.Domain.Models.Snips
{
    public class RedactionSnipDao : BaseSnipDao
    {
        protected RedactionSnipDao()
        {
            // used for serialization
        }

        public RedactionSnipDao(Guid id, Guid documentId, int pageNumber, float x1, float x2, float y1, float y2) : base(id, documentId, SnipType.Redaction, pageNumber, x1, x2, y1, y2)
        {
        }
    }
}
