/*
 * Builds the Mapster rule that turns a domain MarkupSnip into a MarkupSnipDao for storage,
 * renaming Guid to Id and copying the page, anchor point, markup kind, color, font size, text and
 * arrow end points under their own names.
 */
using IxdeLia.Domain.Models.Snips;
using QualeZo.Models;
using Mapster;
using System;

namespace QualeZo.Mapping.Snips
{
    public static class MarkupSnipDaoMapster
    {
        public static TypeAdapterConfig GetMappingConfig()
        {
            // Only the X1 and Y1 corner is mapped, with arrows given by their own start and end
            // coordinates; NewConfig replaces any earlier rule for this pair, and the returned
            // Config is the settings object callers adapt with.
            return TypeAdapterConfig<MarkupSnip, MarkupSnipDao>.NewConfig()
                .Map(destination => destination.Id, source => source.Guid)
                .Map(destination => destination.DocumentId, source => source.DocumentId)
                .Map(destination => destination.PageNumber, source => source.PageNumber)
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
                .MapToConstructor(true)
                .Config;
        }
    }
}
