/*
 * Builds the Mapster rule that turns a stored markup record into a domain markup snip, renaming Id
 * to Guid. The generic NewConfig call registers the rule in Mapster's global settings and replaces
 * any earlier rule for this pair. The file name from the latest call therefore applies to all
 * later mappings.
 */
using System;
using IxdeLia.Domain.Models.Snips;
using QualeZo.Models;
using Mapster;

namespace QualeZo.Mapping.Snips
{
    public static class MarkupSnipMapster
    {
        public static TypeAdapterConfig GetMappingConfig(string fileName)
        {
            return TypeAdapterConfig<MarkupSnipDao, MarkupSnip>.NewConfig()
                .Map(destination => destination.Guid, source => source.Id)
                .Map(destination => destination.DocumentId, source => source.DocumentId)
                .Map(destination => destination.PageNumber, source => source.PageNumber)
                .Map(destination => destination.FileName, source => fileName)
                .Map(destination => destination.X1, source => source.X1)
                .Map(destination => destination.Y1, source => source.Y1)
                .Map(destination => destination.MarkupType, source => source.MarkupType)
                .Map(destination => destination.Color, source => source.Color)
                .Map(destination => destination.FontSize, source => source.FontSize)
                .Map(destination => destination.Content, source => source.Content)
                .Map(destination => destination.ArrowStartX, source => source.ArrowStartX)
                .Map(destination => destination.ArrowStartY, source => source.ArrowStartY)
                .Map(destination => destination.ArrowEndX, source => source.ArrowEndX)
                .Map(destination => destination.ArrowEndY, source => source.ArrowEndY)
                .MapToConstructor(true).Config;
        }
    }
}
