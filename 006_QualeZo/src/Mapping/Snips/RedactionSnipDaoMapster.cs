/*
 * Builds the Mapster rule that turns a domain redaction snip back into its stored record, the
 * reverse of the redaction snip mapping. It renames Guid to Id and copies the page and corner
 * coordinates.
 */
using System;
using IxdeLia.Domain.Models.Snips;
using QualeZo.Models;
using Mapster;
using System.Linq.Expressions;

namespace QualeZo.Mapping.Snips
{
    public static class RedactionSnipDaoMapster
    {
        public static TypeAdapterConfig GetMappingConfig()
        {
            return TypeAdapterConfig<RedactionSnip, RedactionSnipDao>.NewConfig()
                .Map(destination => destination.Id, source => source.Guid)
                .Map(destination => destination.DocumentId, source => source.DocumentId)
                .Map(destination => destination.PageNumber, source => source.PageNumber)
                .Map(destination => destination.X1, source => source.X1)
                .Map(destination => destination.X2, source => source.X2)
                .Map(destination => destination.Y1, source => source.Y1)
                .Map(destination => destination.Y2, source => source.Y2)
                .MapToConstructor(true).Config;
        }
    }
}
