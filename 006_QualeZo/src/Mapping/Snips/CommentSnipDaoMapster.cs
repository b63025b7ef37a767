/*
 * Builds the Mapster rule that turns a domain CommentSnip into a CommentSnipDao for storage,
 * copying its text, page number and box corners and renaming Guid to Id; CommentSnipMapster holds
 * the reverse direction.
 */
using IxdeLia.Domain.Models.Snips;
using QualeZo.Models;
using Mapster;
using System;

namespace QualeZo.Mapping.Snips
{
    public static class CommentSnipDaoMapster
    {
        public static TypeAdapterConfig GetMappingConfig()
        {
            // NewConfig replaces any rule already registered for this type pair, and Config
            // returns the settings object that holds it, which callers then adapt with.
            return TypeAdapterConfig<CommentSnip, CommentSnipDao>.NewConfig()
                .Map(destination => destination.Id, source => source.Guid)
                .Map(destination => destination.DocumentId, source => source.DocumentId)
                .Map(destination => destination.Content, source => source.Content)
                .Map(destination => destination.PageNumber, source => source.PageNumber)
                .Map(destination => destination.X1, source => source.X1)
                .Map(destination => destination.X2, source => source.X2)
                .Map(destination => destination.Y1, source => source.Y1)
                .Map(destination => destination.Y2, source => source.Y2)
                .MapToConstructor(true)
                .Config;
        }
    }
}
