/*
 * Builds a Mapster configuration that turns a SnipDao into a ValidationSnip, copying the document,
 * page and corner coordinates, with Id becoming Guid and Name becoming SnipName.
 */
using IxdeLia.Domain.Models.Snips;

using QualeZo.Models;

using Mapster;

namespace QualeZo.Mapping.Snips;

public static class ValidationSnipMapster
{
    /// <summary>
    /// fileName is captured from the argument, so every snip mapped gets the same FileName;
    /// NewConfig acts on Mapster's global settings, so each call replaces the previous mapping, and
    /// MapToConstructor(true) builds ValidationSnip through its constructor.
    /// </summary>
    public static TypeAdapterConfig GetMappingConfig(string fileName) =>
        TypeAdapterConfig<SnipDao, ValidationSnip>.NewConfig()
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
}
