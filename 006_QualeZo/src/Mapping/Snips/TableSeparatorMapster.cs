/*
 * Builds the Mapster rule that turns a stored table separator record into the index processor's
 * separator model through the destination's constructor. It maps Position to Coord and the
 * IsCustom and IsRemoved flags to Custom and Removed.
 */
using IxdeLia.Domain.Models.Snips;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using Mapster;
using System.Linq.Expressions;

namespace QualeZo.Mapping.Snips
{
    public static class TableSeparatorMapster
    {
        public static TypeAdapterConfig GetMappingConfig()
        {
            return TypeAdapterConfig<TableSeparatorDao, TableSeparator>.NewConfig()
                .Map(destination => destination.Coord, source => source.Position)
                .Map(destination => destination.Custom, source => source.IsCustom)
                .Map(destination => destination.Removed, source => source.IsRemoved)
                .MapToConstructor(true).Config;
        }
    }
}
