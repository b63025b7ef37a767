/*
 * Builds a Mapster rule that turns a domain CommentSnip into a CMCommentSnipDao. It keeps a single
 * point (X1, Y1) rather than a box and carries the thread link, creation and edit times, author
 * and resolved flag.
 */
using System;
using IxdeLia.Domain.Models.Snips;
using QualeZo.Models;
using Mapster;

namespace QualeZo.Mapping.Snips;

public static class CMCommentSnipDaoMapster
{
    public static TypeAdapterConfig GetMappingConfig()
    {
        // Through the constructor mapping, Guid becomes Id and ThreadId becomes CommentThreadId.
        // The value returned is the config holding this rule, which callers pass to Mapster when
        // adapting.
        return TypeAdapterConfig<CommentSnip, CMCommentSnipDao>.NewConfig()
            .MapToConstructor(true)
            .Map(destination => destination.Id, source => source.Guid)
            .Map(destination => destination.DocumentId, source => source.DocumentId)
            .Map(destination => destination.PageNumber, source => source.PageNumber)
            .Map(destination => destination.X1, source => source.X1)
            .Map(destination => destination.Y1, source => source.Y1)
            .Map(destination => destination.CommentThreadId, source => source.ThreadId)
            .Map(destination => destination.CreationTime, source => source.CreationTime)
            .Map(destination => destination.LastEditTime, source => source.LastEditTime)
            .Map(destination => destination.Author, source => source.Author)
            .Map(destination => destination.IsResolved, source => source.IsResolved)
            .Config;
    }
}
