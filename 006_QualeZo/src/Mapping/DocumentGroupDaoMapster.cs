/*
 * Registers one Mapster mapping that works in both directions between DocumentGroup and
 * DocumentGroupDao, pairing Guid with Id and Name with Name, and exposes the configuration that
 * holds it.
 */
using IxdeLia.Domain.Models.Documents;
using QualeZo.Models;
using Mapster;

namespace QualeZo.Mapping;

public static class DocumentGroupDaoMapster
{
    /// <summary>
    /// Built once, when the class is first used. TwoWays also registers the reverse map, from
    /// DocumentGroupDao back to DocumentGroup.
    /// </summary>
    private static readonly TwoWaysTypeAdapterSetter<DocumentGroup, DocumentGroupDao> adapter = TypeAdapterConfig<DocumentGroup, DocumentGroupDao>
        .NewConfig()
        .TwoWays()
        .Map(destination => destination.Id, source => source.Guid)
        .Map(destination => destination.Name, source => source.Name)
        .MapToConstructor(true);

    public static TypeAdapterConfig GetMappingConfig()
    {
        return adapter.DestinationToSourceSetter.Config;
    }

    public static TypeAdapterConfig GetReverseMappingConfig()
    {
        return adapter.DestinationToSourceSetter.Config;
    }
}
