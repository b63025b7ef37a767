/*
 * Registers CommentSnipDao to LegacyCommentSnipDao rules on Mapster's global settings, copying the
 * id, content, page number and four coordinates, and returns that shared config.
 */
using IxdeLia.Domain.Models.Legacy.Snips;
using IxdeLia.Domain.Models.Snips;
using Mapster;

namespace IxdeLia.Domain.Mapping.Snips
{
    public static class LegacyCommentSnipMapster
    {
        public static TypeAdapterConfig GetMappingConfig()
        {
            // NewConfig replaces any rules already set for this pair, so calling this again does
            // not stack mappings.
            return TypeAdapterConfig<CommentSnipDao, LegacyCommentSnipDao>.NewConfig()
                .Map(dest => dest.Id, src => src.Id)
                .Map(dest => dest.Content, src => src.Content)
                .Map(dest => dest.PageNumber, src => src.PageNumber)
                .Map(dest => dest.X1, src => src.X1)
                .Map(dest => dest.X2, src => src.X2)
                .Map(dest => dest.Y1, src => src.Y1)
                .Map(dest => dest.Y2, src => src.Y2)
                .MapToConstructor(true)
                .Config;
        }
    }
}
