/*
 * Extension methods that turn current DAOs into legacy DAOs through Mapster. The three snip
 * configs are built once and held in static fields, while the document, group and setting configs
 * are built again on each call. Snips are mapped on their own first: callers convert comment and
 * ranged snips with MapToLegacySnip and pass the resulting lists into MapToLegacyDocumentMetadata.
 */
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Mapping;
using IxdeLia.Domain.Mapping.Snips;
using IxdeLia.Domain.Models;
using IxdeLia.Domain.Models.Documents;
using IxdeLia.Domain.Models.Legacy.Documents;
using IxdeLia.Domain.Models.Legacy.Settings;
using IxdeLia.Domain.Models.Legacy.Snips;
using IxdeLia.Domain.Models.Snips;
using Mapster;
using System;
using System.Collections.Generic;

namespace IxdeLia.Domain.Extensions
{
    public static class MappingExtensions
    {
        #region Private Properties
        /// <summary>
        /// These static readonly configs are built when the class is first used; if any
        /// GetMappingConfig throws, every method here fails with TypeInitializationException.
        /// </summary>
        private static readonly TypeAdapterConfig LegacyCommentSnipTypeAdapterConfig = LegacyCommentSnipMapster.GetMappingConfig();
        private static readonly TypeAdapterConfig LegacySnipTypeAdapterConfig = LegacySnipMapster.GetMappingConfig();
        private static readonly TypeAdapterConfig LegacyTableSnipTypeAdapterConfig = LegacyTableSnipMapster.GetMappingConfig();
        #endregion Private Properties

        #region Public Methods
        public static LegacyCommentSnipDao MapToLegacySnip(this CommentSnipDao baseSnipDao)
        {
            // Only Comment snips convert. Every other SnipType throws NotImplementedException,
            // including Redaction, Search, Markup and Answer through the discard arm.
            return baseSnipDao.Type switch
            {
                SnipType.Comment => baseSnipDao.Adapt<LegacyCommentSnipDao>(LegacyCommentSnipTypeAdapterConfig),
                SnipType.Unknown or
                SnipType.Exception or
                SnipType.Sum or
                SnipType.Table or
                SnipType.Text or
                SnipType.Validation
                => throw new NotImplementedException(),
                _ => throw new NotImplementedException()
            };

        }

        public static LegacyRangedSnipDao MapToLegacySnip(this RangedSnipDao baseSnipDao)
        {
            // Table snips use the table config and yield a LegacyTableSnipDao; Exception, Sum,
            // Text and Validation yield a plain LegacySnipDao. Both are returned as
            // LegacyRangedSnipDao, and Unknown, Comment or any other type throws.
            return baseSnipDao.Type switch
            {
                SnipType.Table => baseSnipDao.Adapt<LegacyTableSnipDao>(LegacyTableSnipTypeAdapterConfig),
                SnipType.Exception or
                SnipType.Sum or
                SnipType.Text or
                SnipType.Validation
                => baseSnipDao.Adapt<LegacySnipDao>(LegacySnipTypeAdapterConfig),
                SnipType.Unknown
                => throw new NotImplementedException(),
                _ => throw new NotImplementedException()
            };
        }

        public static LegacyDocumentMetadataDao MapToLegacyDocumentMetadata(
            this DocumentMetadataDao document,
            string documentGroup,
            List<LegacyCommentSnipDao> commentSnips,
            List<LegacyRangedSnipDao> rangeSnips)
        {
            // The config is built per call because it takes the group name and the already mapped
            // snip lists as inputs.
            return document.Adapt<LegacyDocumentMetadataDao>(
                LegacyDocumentMetadataMapster.GetMappingConfig(
                    documentGroup,
                    commentSnips,
                    rangeSnips));
        }

        public static LegacyDocumentGroupDao MapToLegacyDocumentGroup(this DocumentGroupDao documentGroupDao)
        {
            return documentGroupDao.Adapt<LegacyDocumentGroupDao>(LegacyDocumentGroupDaoMapster.GetMappingConfig());
        }

        public static LegacySettingDao MapToLegacySetting(this SettingDao settingDao)
        {
            return settingDao.Adapt<LegacySettingDao>(LegacySettingDaoMapster.GetMappingConfig());
        }
        #endregion Public Methods
    }
}
