/*
 * Builds the Mapster rule that turns a table snip into its TableSnipDao form, renaming fields such
 * as Guid to Id and ManualSnip to IsManual and folding the separate column and row separator lists
 * into one Separators sequence. NewConfig registers the rule on Mapster's global settings, and
 * Config returns that shared configuration, so each call replaces the earlier rule for this type
 * pair.
 */
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models.Snips;
using QualeZo.Models;
using Mapster;
using System;
using System.Linq;
using TableSeparator = IxdeLia.Index.Processor.Models.TableSeparator;

namespace QualeZo.Mapping.Snips
{
    public static class TableSnipDaoMapster
    {
        public static TypeAdapterConfig GetMappingConfig()
        {
            // Column separators come first, then row separators, each tagged with its
            // TableSeparatorType and with Coord narrowed to float, so the reverse mapping can
            // split the single list apart again by that tag.
            var tableSnipMappingConfig = TypeAdapterConfig<QualeZo.Models.TableSnip, TableSnipDao>
              .NewConfig()
                .Map(destination => destination.Id, source => source.Guid)
                .Map(destination => destination.DocumentId, source => source.DocumentId)
                .Map(destination => destination.Name, source => source.SnipName)
                .Map(destination => destination.PageNumber, source => source.PageNumber)
                .Map(destination => destination.IsManual, source => source.ManualSnip)
                .Map(destination => destination.X1, source => source.X1)
                .Map(destination => destination.X2, source => source.X2)
                .Map(destination => destination.Y1, source => source.Y1)
                .Map(destination => destination.Y2, source => source.Y2)
                .Map(destination => destination.HeadersSeparatorCoordinate, source => source.HeadersSeparatorCoordinate)
                .Map(destination => destination.Separators, source => source.ColumnSeparators
                            .Select(separator => new TableSeparatorDao(TableSeparatorType.Column, (float)separator.Coord, separator.Removed, separator.Custom))
                            .Concat(source.RowSeparators.Select(x => new TableSeparatorDao(TableSeparatorType.Row, (float)x.Coord, x.Removed, x.Custom))))
                .MapToConstructor(true)
                .Config;

            return tableSnipMappingConfig;
        }
    }
}
