/*
 * Builds the Mapster rule that turns a generic stored snip record into a sum snip, the reverse
 * direction of the snip record mapping. It renames Id to Guid and Name to SnipName.
 */
using System;
using IxdeLia.Domain.Models.Snips;
using QualeZo.Models;
using Mapster;
using System.Linq.Expressions;

namespace QualeZo.Mapping.Snips
{
    public static class SumSnipMapster
    {
        public static TypeAdapterConfig GetMappingConfig(string fileName)
        {
            return TypeAdapterConfig<SnipDao, SumSnip>.NewConfig()
                .Map(destination => destination.Guid, source => source.Id)
                .Map(destination => destination.DocumentId, source => source.DocumentId)
                .Map(destination => destination.FileName, source => fileName)
                .Map(destination => destination.SnipName, source => source.Name)
                .Map(destination => destination.PageNumber, source => source.PageNumber)
                .Map(destination => destination.X1, source => source.X1)
                .Map(destination => destination.X2, source => source.X2)
                .Map(destination => destination.Y1, source => source.Y1)
                .Map(destination => destination.Y2, source => source.Y2)
                .MapToConstructor(true).Config;
        }
    }
}
