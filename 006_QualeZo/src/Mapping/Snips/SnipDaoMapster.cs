/*
 * Builds the Mapster rule that flattens a domain snip into the generic stored snip record. It
 * renames Guid to Id and SnipName to Name, and stores the type value returned by the snip's
 * GetSnipTypeByType method.
 */
using System;
using IxdeLia.Domain.Models.Snips;
using QualeZo.Models;
using Mapster;

namespace QualeZo.Mapping.Snips
{
    public static class SnipDaoMapster
    {
        public static TypeAdapterConfig GetMappingConfig()
        {
            return TypeAdapterConfig<Snip, SnipDao>.NewConfig()
                .Map(destination => destination.Id, source => source.Guid)
                .Map(destination => destination.DocumentId, source => source.DocumentId)
                .Map(destination => destination.Type, source => source.GetSnipTypeByType())
                .Map(destination => destination.Name, source => source.SnipName)
                .Map(destination => destination.PageNumber, source => source.PageNumber)
                .Map(destination => destination.X1, source => source.X1)
                .Map(destination => destination.X2, source => source.X2)
                .Map(destination => destination.Y1, source => source.Y1)
                .Map(destination => destination.Y2, source => source.Y2).Config;
        }
    }
}
