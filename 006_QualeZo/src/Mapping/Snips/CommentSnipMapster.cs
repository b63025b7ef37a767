/*
 * Builds Mapster rules that turn stored comment records, either CommentSnipDao or
 * CMCommentSnipDao, back into domain CommentSnip objects. The records carry no file name or snip
 * name, so the caller passes the file name in and the snip name is set to an empty string. The
 * second rule also copies the thread, timestamps, author and resolved state.
 */
using IxdeLia.Domain.Models.Snips;
using QualeZo.Models;
using Mapster;
using System;

namespace QualeZo.Mapping.Snips
{
    public static class CommentSnipMapster
    {
        /// <summary>
        /// For example, a CommentSnipDao with Id g mapped through GetMappingConfig("a.pdf") gives a
        /// CommentSnip whose Guid is g, FileName is "a.pdf" and SnipName is empty.
        /// </summary>
        public static TypeAdapterConfig GetMappingConfig(string fileName)
        {
            // fileName is captured in the mapping expression, and NewConfig discards any earlier
            // rule for this pair, so the file name from the latest call is the one applied;
            // MapToConstructor has Mapster create the CommentSnip through its constructor with
            // these values as arguments.
            return TypeAdapterConfig<CommentSnipDao, CommentSnip>.NewConfig()
                .Map(destination => destination.Guid, source => source.Id)
                .Map(destination => destination.DocumentId, source => source.DocumentId)
                .Map(destination => destination.FileName, source => fileName)
                .Map(destination => destination.SnipName, source => string.Empty)
                .Map(destination => destination.Content, source => source.Content)
                .Map(destination => destination.PageNumber, source => source.PageNumber)
                .Map(destination => destination.X1, source => source.X1)
                .Map(destination => destination.X2, source => source.X2)
                .Map(destination => destination.Y1, source => source.Y1)
                .Map(destination => destination.Y2, source => source.Y2)
                .MapToConstructor(true)
                .Config;
        }

        /// <summary>
        /// Same shape as GetMappingConfig but reads a CMCommentSnipDao, whose CommentThreadId
        /// becomes ThreadId while the other extra fields keep their names.
        /// </summary>
        public static TypeAdapterConfig GetMappingConfig2(string fileName)
        {
            return TypeAdapterConfig<CMCommentSnipDao, CommentSnip>.NewConfig()
                .Map(destination => destination.Guid, source => source.Id)
                .Map(destination => destination.DocumentId, source => source.DocumentId)
                .Map(destination => destination.FileName, source => fileName)
                .Map(destination => destination.SnipName, source => string.Empty)
                .Map(destination => destination.Content, source => source.Content)
                .Map(destination => destination.PageNumber, source => source.PageNumber)
                .Map(destination => destination.ThreadId, source => source.CommentThreadId)
                .Map(destination => destination.CreationTime, source => source.CreationTime)
                .Map(destination => destination.LastEditTime, source => source.LastEditTime)
                .Map(destination => destination.Author, source => source.Author)
                .Map(destination => destination.IsResolved, source => source.IsResolved)
                .Map(destination => destination.X1, source => source.X1)
                .Map(destination => destination.X2, source => source.X2)
                .Map(destination => destination.Y1, source => source.Y1)
                .Map(destination => destination.Y2, source => source.Y2)
                .MapToConstructor(true)
                .Config;
        }
    }
}
