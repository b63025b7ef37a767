using System.Collections.Generic;
using IxdeLia.Domain.Models.Documents;
using IxdeLia.Domain.Models.Legacy.Documents;
using IxdeLia.Domain.Models.Legacy.Snips;
using Mapster;

namespace IxdeLia.Domain.Mapping
{
    /// <summary>
    /// Builds the legacy file entry from current metadata plus values that the metadata does not
    /// hold.
    /// </summary>
    public static class LegacyDocumentMetadataMapster
    {
        /// <summary>
        /// Each call builds its own config, so the group name and lists apply only to mappings
        /// that use the returned config.
        /// </summary>
        public static TypeAdapterConfig GetMappingConfig(string groupName, List<LegacyCommentSnipDao> commentSnips,
            List<LegacyRangedSnipDao> rangeSnips)
        {
            return new TypeAdapterConfig().NewConfig<DocumentMetadataDao, LegacyDocumentMetadataDao>()
                .ConstructUsing(source => new LegacyDocumentMetadataDao(source.Id, source.Name,
                    source.Path, source.RelativePath, groupName, source.ImportedBy, source.ImportedAt,
                    source.Password, source.Compressed))
                .Map(dest => dest.Type, src => "pdf")
                .AfterMapping((d, e) => { e.CommentSnips = commentSnips; })
                .AfterMapping((d, e) => { e.RangeSnips = rangeSnips; })
                .MapToConstructor(true)
                .Config;
        }
    }
}
