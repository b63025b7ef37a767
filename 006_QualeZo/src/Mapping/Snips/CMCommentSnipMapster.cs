/*
 * Builds the reverse Mapster rule, turning a stored CMCommentSnipDao into a CommentSnip that
 * carries the given file name and an empty snip name.
 */
using System;
using IxdeLia.Domain.Models.Snips;
using QualeZo.Models;
using Mapster;

namespace QualeZo.Mapping.Snips;

public static class CMCommentSnipMapster
{
    public static TypeAdapterConfig GetMappingConfig(string fileName)
    {
        // CommentThreadId feeds ThreadId, and SnipName is set to a constant empty string because
        // the forward rule stores no name to read back.
        return TypeAdapterConfig<CMCommentSnipDao, CommentSnip>.NewConfig()
            .MapToConstructor(true)
            .Map(destination => destination.Guid, source => source.Id)
            .Map(destination => destination.DocumentId, source => source.DocumentId)
            .Map(destination => destination.FileName, source => fileName)
            .Map(destination => destination.SnipName, source => string.Empty)
            .Map(destination => destination.PageNumber, source => source.PageNumber)
            .Map(destination => destination.X1, source => source.X1)
            .Map(destination => destination.Y1, source => source.Y1)
            .Map(destination => destination.ThreadId, source => source.CommentThreadId)
            .Config;
    }
}
