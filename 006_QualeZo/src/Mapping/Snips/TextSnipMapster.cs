/*
 * Builds the Mapster rule that turns a stored SnipDao into a text snip, copying the id, document,
 * name, page and corner coordinates and setting FileName from the argument. As with the table
 * mapping, the rule is kept on Mapster's global settings, so the latest call's file name applies
 * to later mappings of this pair.
 */
using IxdeLia.Domain.Models.Snips;
using QualeZo.Models;
using Mapster;
using System;

namespace QualeZo.Mapping.Snips
{
    public static class TextSnipMapster
    {
        public static TypeAdapterConfig GetMappingConfig(string fileName)
        {
            var snippetConfig = TypeAdapterConfig<SnipDao, QualeZo.Models.TextSnip>
                 .NewConfig()
                 .Map(destination => destination.Guid, source => source.Id)
            .Map(destination => destination.DocumentId, source => source.DocumentId)
            .Map(destination => destination.FileName, source => fileName)
            .Map(destination => destination.SnipName, source => source.Name)
            .Map(destination => destination.PageNumber, source => source.PageNumber)
            .Map(destination => destination.X1, source => source.X1)
            .Map(destination => destination.X2, source => source.X2)
            .Map(destination => destination.Y1, source => source.Y1)
            .Map(destination => destination.Y2, source => source.Y2)
            .MapToConstructor(true)
            .Config;

            return snippetConfig;
        }
    }
}
