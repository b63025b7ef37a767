/*
 * Concrete named snip whose SnipType is chosen by the caller, while the other subclasses fix their
 * type in the constructor.
 */
using System;
using IxdeLia.Domain.Enums;
using Newtonsoft.Json;

namespace IxdeLia.Domain.Models.Snips
{
    public class SnipDao : RangedSnipDao
    {
        protected SnipDao()
        {
            // used for serialization
        }

        public SnipDao(Guid id, Guid documentId, SnipType type, string name, int pageNumber, float x1, float x2, float y1, float y2) : base(
            id, documentId, type, name, pageNumber, x1, x2, y1, y2)
        {
        }
    }
}
