/*
 * Converts between this library's snip, document and document group models and the IxdeLia DAO
 * types with Mapster, choosing the concrete target class from each snip's type. Mapping toward
 * DAOs fetches its config from the Dao mapster classes on every call, while mapping back uses
 * configs built once in static fields. An exception from any of those static GetMappingConfig
 * calls would surface as a TypeInitializationException on first use of the class.
 */
using System;
using QualeZo.Models;

namespace QualeZo
{
    using Mapping;
    using Mapping.Snips;
    using IxdeLia.Domain.Models.Documents;
    using IxdeLia.Domain.Models.Snips;
    using Mapster;

    public static class MappingExtensions
    {
        /// <summary>
        /// Configs for DAO-to-model mapping, built once and shared by every MapToSnip call;
        /// CMCommentSnipDao input uses the second comment config.
        /// </summary>
        private static readonly TypeAdapterConfig CommentSnipTypeAdapterConfig = CommentSnipMapster.GetMappingConfig(string.Empty);
        private static readonly TypeAdapterConfig CommentSnipTypeAdapterConfig2 = CommentSnipMapster.GetMappingConfig2(string.Empty);
        private static readonly TypeAdapterConfig MarkupSnipTypeAdapterConfig = MarkupSnipMapster.GetMappingConfig(string.Empty);
        private static readonly TypeAdapterConfig RedactionSnipTypeAdapterConfig = RedactionSnipMapster.GetMappingConfig(string.Empty);
        private static readonly TypeAdapterConfig TableSnipTypeAdapterConfig = TableSnipMapster.GetMappingConfig(string.Empty);
        private static readonly TypeAdapterConfig ExceptionSnipTypeAdapterConfig = ExceptionSnipMapster.GetMappingConfig(string.Empty);
        private static readonly TypeAdapterConfig SumSnipTypeAdapterConfig = SumSnipMapster.GetMappingConfig(string.Empty);
        private static readonly TypeAdapterConfig ValidationSnipTypeAdapterConfig = ValidationSnipMapster.GetMappingConfig(string.Empty);
        private static readonly TypeAdapterConfig TextSnipTypeAdapterConfig = TextSnipMapster.GetMappingConfig(string.Empty);
        private static readonly TypeAdapterConfig AnswerSnipTypeAdapterConfig = AnswerSnipMapster.GetMappingConfig(string.Empty);

        private static readonly TypeAdapterConfig LegacyCommentSnipTypeAdapterConfig = IxdeLia.Domain.Mapping.Snips.LegacyCommentSnipMapster.GetMappingConfig();
        private static readonly TypeAdapterConfig LegacySnipTypeAdapterConfig = IxdeLia.Domain.Mapping.Snips.LegacySnipMapster.GetMappingConfig();
        private static readonly TypeAdapterConfig LegacyTableSnipTypeAdapterConfig = IxdeLia.Domain.Mapping.Snips.LegacyTableSnipMapster.GetMappingConfig();
        
        public static BaseSnipDao MapToDao(this Models.Snip snip)
        {
            // The name from GetSnipTypeByType is parsed into the domain SnipType enum, and
            // Enum.Parse throws ArgumentException for a name with no matching member. A comment
            // whose ThreadId is null or empty, or that is not a CommentSnip, becomes a
            // CommentSnipDao, otherwise a CMCommentSnipDao. Exception, Sum, Validation and any
            // unlisted type fall to the default and become a plain SnipDao.
            return (IxdeLia.Domain.Enums.SnipType) Enum.Parse(typeof(IxdeLia.Domain.Enums.SnipType), snip.GetSnipTypeByType()) switch
                {
                    IxdeLia.Domain.Enums.SnipType.Answer => snip.Adapt<AnswerSnipDao>(AnswerSnipDaoMapster.GetMappingConfig()),
                    IxdeLia.Domain.Enums.SnipType.Comment => (snip as CommentSnip)?.ThreadId is null or "" ? snip.Adapt<CommentSnipDao>(CommentSnipDaoMapster.GetMappingConfig()) : snip.Adapt<CMCommentSnipDao>(CMCommentSnipDaoMapster.GetMappingConfig()),
                    IxdeLia.Domain.Enums.SnipType.Markup => snip.Adapt<MarkupSnipDao>(MarkupSnipDaoMapster.GetMappingConfig()),
                    IxdeLia.Domain.Enums.SnipType.Redaction => snip.Adapt<RedactionSnipDao>(RedactionSnipDaoMapster.GetMappingConfig()),
                    IxdeLia.Domain.Enums.SnipType.Table => snip.Adapt<TableSnipDao>(TableSnipDaoMapster.GetMappingConfig()),
                    _ => snip.Adapt<SnipDao>(SnipDaoMapster.GetMappingConfig())
                };
        }

        public static DocumentGroupDao MapToDao(this Models.DocumentGroup documentGroup)
        {
            return documentGroup.Adapt<DocumentGroupDao>(DocumentGroupDaoMapster.GetMappingConfig());
        }

        public static DocumentMetadataDao MapToDao(this Models.Document document)
        {
            var documentMetadataDao = document.Adapt<DocumentMetadataDao>(DocumentMetadataDaoMapster.GetMappingConfig());
            // This assignment overrides whatever Adapt set; a document with no group gets
            // Guid.Empty.
            documentMetadataDao.DocumentGroupId = document.Group?.Guid ?? Guid.Empty; 
            return documentMetadataDao;
        }

        public static Models.Snip MapToSnip(this BaseSnipDao baseSnipDao, string fileName)
        {
            // The DAO's Type picks the model class, the DAO's runtime class picks between the two
            // comment configs, and any type not listed becomes a TextSnip.
            Models.Snip snip = baseSnipDao.Type switch
                {
                    IxdeLia.Domain.Enums.SnipType.Answer => baseSnipDao.Adapt<Models.Snips.AnswerSnip>(AnswerSnipTypeAdapterConfig),
                    IxdeLia.Domain.Enums.SnipType.Comment => baseSnipDao.Adapt<CommentSnip>(baseSnipDao is CMCommentSnipDao ? CommentSnipTypeAdapterConfig2 : CommentSnipTypeAdapterConfig),
                    IxdeLia.Domain.Enums.SnipType.Markup => baseSnipDao.Adapt<MarkupSnip>(MarkupSnipTypeAdapterConfig),
                    IxdeLia.Domain.Enums.SnipType.Redaction => baseSnipDao.Adapt<RedactionSnip>(RedactionSnipTypeAdapterConfig),
                    IxdeLia.Domain.Enums.SnipType.Table => baseSnipDao.Adapt<TableSnip>(TableSnipTypeAdapterConfig),
                    IxdeLia.Domain.Enums.SnipType.Exception => baseSnipDao.Adapt<ExceptionSnip>(ExceptionSnipTypeAdapterConfig),
                    IxdeLia.Domain.Enums.SnipType.Sum => baseSnipDao.Adapt<SumSnip>(SumSnipTypeAdapterConfig),
                    IxdeLia.Domain.Enums.SnipType.Validation => baseSnipDao.Adapt<ValidationSnip>(ValidationSnipTypeAdapterConfig),
                    _ => baseSnipDao.Adapt<TextSnip>(TextSnipTypeAdapterConfig)
                };

            // Assigned after mapping, so the caller's fileName replaces any value Adapt produced.
            snip.FileName = fileName;
            
            return snip;
        }
        
        public static Models.DocumentGroup MapToDocumentGroup(this DocumentGroupDao documentGroupDao)
        {
            // Uses the reverse config of the same mapster class that MapToDao uses for groups.
            return documentGroupDao.Adapt<Models.DocumentGroup>(DocumentGroupDaoMapster.GetReverseMappingConfig());
        }
    }
}
