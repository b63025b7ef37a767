/*
 * Marks a page region for redaction; it starts selected and, having no overrides, uses Snip's own
 * colors.
 */
using System;

namespace QualeZo.Models
{
    public class RedactionSnip : Snip
    {
        public RedactionSnip(
            Guid guid,
            Guid documentId,
            string fileName,
            string snipName,
            int pageNumber,
            float x1,
            float y1,
            float x2,
            float y2) : base(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2)
        {
            Selected = true;
        }

    }
}
