/*
 * Comment snip with a full rectangle and text, Type SnipType.Comment. LegacyIxdeLiaDao maps these
 * per document into legacy comments.
 */
using System;
using IxdeLia.Domain.Enums;
using Newtonsoft.Json;

namespace IxdeLia.Domain.Models.Snips
{
    public class CommentSnipDao : BaseSnipDao
    {
        protected CommentSnipDao()
        {
            // used for serialization
        }

        public CommentSnipDao(Guid id, Guid documentId, string content, int pageNumber, float x1, float x2, float y1, float y2) : base(id, documentId, SnipType.Comment, pageNumber, x1, x2, y1, y2)
        {
            Content = content;
        }

        [JsonProperty(PropertyName = "content")]
        public string Content { get; set; }
    }
}
