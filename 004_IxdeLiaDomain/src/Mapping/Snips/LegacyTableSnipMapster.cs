using IxdeLia.Domain.Models.Legacy.Snips;
using IxdeLia.Domain.Models.Snips;
using Mapster;

namespace IxdeLia.Domain.Mapping.Snips
{
    public static class LegacyTableSnipMapster
    {
        public static TypeAdapterConfig GetMappingConfig()
        {
            // Copies the name, type, page and the four coordinates into the legacy table through its
            // constructor; the separators are mapped by the separator config registered first.
            LegacyTableSeparatorMapster.GetMappingConfig();
            return TypeAdapterConfig<TableSnipDao, LegacyTableSnipDao>.NewConfig()
                .Map(dest => dest.Id, src => src.Id)
                .Map(dest => dest.Type, src => src.Type)
                .Map(dest => dest.IsManual, src => src.IsManual)
                .Map(dest => dest.Name, src => src.Name)
                .Map(dest => dest.PageNumber, src => src.PageNumber)
                .Map(dest => dest.X1, src => src.X1)
                .Map(dest => dest.X2, src => src.X2)
                .Map(dest => dest.Y1, src => src.Y1)
                .Map(dest => dest.Y2, src => src.Y2)
                .Map(dest => dest.Separators, src => src.Separators)
                .MapToConstructor(true)
                .Config;
        }
    }
}
