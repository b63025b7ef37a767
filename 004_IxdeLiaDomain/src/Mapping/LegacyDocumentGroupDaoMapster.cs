/*
 * Registers the DocumentGroupDao to LegacyDocumentGroupDao rules on Mapster's global settings,
 * copying Id and Name into the legacy constructor, and returns that global config.
 */
using IxdeLia.Domain.Models.Documents;
using IxdeLia.Domain.Models.Legacy.Documents;
using Mapster;

namespace IxdeLia.Domain.Mapping
{
    public static class LegacyDocumentGroupDaoMapster
    {
        public static TypeAdapterConfig GetMappingConfig()
        {
            return TypeAdapterConfig<DocumentGroupDao, LegacyDocumentGroupDao>.NewConfig()
                .Map(dest => dest.Id, src => src.Id)
                .Map(dest => dest.Name, src => src.Name)
                .MapToConstructor(true)
                .Config;
        }
    }
}
