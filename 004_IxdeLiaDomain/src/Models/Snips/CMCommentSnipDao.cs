/*
 * A point comment that belongs to a thread, with author, creation time, optional last-edit time
 * and resolved flag. Its Type is SnipType.Comment, the same as CommentSnipDao, so the type alone
 * does not tell the two apart.
 */
using System;
using IxdeLia.Domain.Enums;
using Newtonsoft.Json;

namespace IxdeLia.Domain.Models.Snips
{
    public class CMCommentSnipDao : BaseSnipDao
    {
        protected CMCommentSnipDao()
        {
            // used for serialization
        }

        /// <summary>
        /// X1 equals X2 and Y1 equals Y2, giving a point. IsResolved is not a parameter, so it
        /// starts false until it is set.
        /// </summary>
        public CMCommentSnipDao(Guid id, Guid documentId, string commentThreadId, DateTimeOffset creationTime, DateTimeOffset? lastEditTime, string author, string content, int pageNumber, float x1, float y1)
            : base(id, documentId, SnipType.Comment, pageNumber, x1, x1, y1, y1)
        {
            CommentThreadId = commentThreadId;
            CreationTime = creationTime;
            LastEditTime = lastEditTime;
            Author = author;
            Content = content;
        }

        [JsonProperty(PropertyName = "commentThreadId")]
        public string CommentThreadId { get; set; }

        [JsonProperty(PropertyName = "creationTime")]
        public DateTimeOffset CreationTime { get; set; }

        /// <summary>
        /// Null is stored as given. The constructor does not check this value against CreationTime.
        /// </summary>
        [JsonProperty(PropertyName = "lastEditTime")]
        public DateTimeOffset? LastEditTime { get; set; }

        [JsonProperty(PropertyName = "author")]
        public string Author { get; set; }

        [JsonProperty(PropertyName = "content")]
        public string Content { get; set; }

        /// <summary>
        /// Written to JSON like the other fields, but only assignment after construction can set
        /// it.
        /// </summary>
        [JsonProperty(PropertyName = "isResolved")]
        public bool IsResolved { get; set; }
    }
}
