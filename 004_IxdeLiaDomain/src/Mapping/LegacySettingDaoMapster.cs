/*
 * Converts SettingDao into LegacySettingDao through rules registered on Mapster's global settings,
 * and returns that shared config.
 */
using IxdeLia.Domain.Models;
using IxdeLia.Domain.Models.Legacy.Settings;
using Mapster;

namespace IxdeLia.Domain.Mapping
{
    public static class LegacySettingDaoMapster
    {
        public static TypeAdapterConfig GetMappingConfig()
        {
            // Type is written as the enum's name lower-cased with the current culture, not as its
            // number.
            return TypeAdapterConfig<SettingDao, LegacySettingDao>.NewConfig()
                .Map(dest => dest.Id, src => src.Id)
                .Map(dest => dest.Type, src => src.Type.ToString().ToLower())
                .Map(dest => dest.Name, src => src.Name)
                .Map(dest => dest.Value, src => src.Value)
                .MapToConstructor(true)
                .Config;
        }
    }
}
