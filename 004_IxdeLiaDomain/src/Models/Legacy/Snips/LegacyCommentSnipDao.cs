/*
 * Legacy comment snip, written as a "comment" element with the shared position attributes plus its
 * text in a "content" attribute.
 */
using System;
using System.Xml.Serialization;

namespace IxdeLia.Domain.Models.Legacy.Snips
{
    [XmlType("comment")]
    public class LegacyCommentSnipDao : LegacyBaseSnipDao
    {
        public LegacyCommentSnipDao(Guid id, string content, int pageNumber, float x1, float x2, float y1, float y2)
            : base(id, pageNumber, x1, x2, y1, y2)
        {
            Content = content;
        }

        private LegacyCommentSnipDao()
        {
            // used for serialization
        }

        /// <summary>
        /// Has no DefaultValue, so it stays null when the attribute is missing.
        /// </summary>
        [XmlAttribute("content")]
        public string Content { get; set; }
    }
}
