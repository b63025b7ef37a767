/*
 * Builds the Mapster rule that turns a stored TableSnipDao back into a table snip and sets
 * FileName from the caller's argument. Plain fields are renamed one to one, and after the object
 * is built two hooks split the combined Separators by type into ColumnSeparators and RowSeparators
 * through TableSeparatorMapster's rule. The rule lives on Mapster's global settings, so later
 * mappings of this pair use the file name from the most recent call.
 */
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models.Snips;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using Mapster;
using MapsterMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using TableSeparator = IxdeLia.Index.Processor.Models.TableSeparator;

namespace QualeZo.Mapping.Snips
{
    public static class TableSnipMapster
    {
        public static TypeAdapterConfig GetMappingConfig(string fileName)
        {
            // Each Where keeps the stored order within its type, so stored separators column A,
            // row B, column C become ColumnSeparators A, C and RowSeparators B, and an empty
            // Separators gives two empty lists.
            var snippetConfig = TypeAdapterConfig<TableSnipDao, QualeZo.Models.TableSnip>
                 .NewConfig()
                 .Map(destination => destination.Guid, source => source.Id)
                 .Map(destination => destination.DocumentId, source => source.DocumentId)
                 .Map(destination => destination.FileName, source => fileName)
                 .Map(destination => destination.SnipName, source => source.Name)
                 .Map(destination => destination.PageNumber, source => source.PageNumber)
                 .Map(destination => destination.ManualSnip, source => source.IsManual)
                 .Map(destination => destination.X1, source => source.X1)
                 .Map(destination => destination.X2, source => source.X2)
                 .Map(destination => destination.Y1, source => source.Y1)
                 .Map(destination => destination.Y2, source => source.Y2)
                 .Map(destination => destination.HeadersSeparatorCoordinate, source => source.HeadersSeparatorCoordinate)
                 .AfterMapping((d, e) => e.ColumnSeparators = d.Separators
                            .Where(x => x.TableSeparatorType == TableSeparatorType.Column)
                            .Adapt<List<TableSeparator>>(TableSeparatorMapster.GetMappingConfig()))
                 .AfterMapping((d, e) => e.RowSeparators = d.Separators
                            .Where(x => x.TableSeparatorType == TableSeparatorType.Row)
                            .Adapt<List<TableSeparator>>(TableSeparatorMapster.GetMappingConfig()))
                 .MapToConstructor(true)
                 .Config;

            return snippetConfig;
        }
    }
}
