/*
 * Builds the Mapster rule that turns a stored SnipDao into a domain ExceptionSnip, renaming Id to
 * Guid and Name to SnipName and taking the file name from the caller, since the record holds none.
 */
using IxdeLia.Domain.Models.Snips;
using QualeZo.Models;
using Mapster;
using System;

namespace QualeZo.Mapping.Snips
{
    public static class ExceptionSnipMapster
    {
        public static TypeAdapterConfig GetMappingConfig(string fileName)
        {
            // MapToConstructor has Mapster create the ExceptionSnip through its constructor,
            // passing the mapped values in as arguments rather than setting them afterwards.
            return TypeAdapterConfig<SnipDao, ExceptionSnip>.NewConfig()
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
    }
}
