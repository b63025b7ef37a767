/*
 * Builds the Mapster config that turns a table separator's single Position and its type into the
 * legacy X/Y pair, with -1 on the axis it does not use.
 */
using IxdeLia.Domain;
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models.Legacy.Snips;
using IxdeLia.Domain.Mapping;
using IxdeLia.Domain.Models.Snips;
using Mapster;

namespace IxdeLia.Domain.Mapping.Snips
{
    public static class LegacyTableSeparatorMapster
    {
        #region Public Methods
        public static TypeAdapterConfig GetMappingConfig()
        {
            // For example, a Column at 12.5 gives XPosition 12.5 and YPosition -1, and a Row gives
            // the reverse. Unknown gives -1 for both.
            return TypeAdapterConfig<TableSeparatorDao, LegacyTableSeparatorDao>
                .NewConfig()
                .Map(
                    destination => destination.XPosition,
                    source => source.TableSeparatorType == TableSeparatorType.Column
                        ? source.Position
                        : -1d
                )
                .Map(
                    destination => destination.YPosition,
                    source => source.TableSeparatorType == TableSeparatorType.Row
                        ? source.Position
                        : -1d
                )
                .Map(destination => destination.IsCustom, source => source.IsCustom)
                .Map(destination => destination.IsRemoved, source => source.IsRemoved)
                .MapToConstructor(true)
                .Config;
        }
        #endregion Public Methods
    }
}
