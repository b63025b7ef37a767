/*
 * Turns one legacy document XML element into the current document metadata model. It resolves the
 * group by name against groups already read and derives the storage type from whether the document
 * is embedded. A null element or a nameless document yields null rather than a partial model.
 */
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models.Documents;
using IxdeLia.Domain.Models.Legacy.Documents;
using IxdeLia.Serialization.Xml.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace IxdeLia.Serialization.Xml
{
    public static class DocumentDeserializer
    {
        public static DocumentMetadataDao DeserializeDocument(this XElement documentElement, IEnumerable<DocumentGroupDao> documentGroups, bool? isEmbedded = null)
        {
            if (documentElement is null)
            {
                return null;
            }

            LegacyDocumentMetadataDao document = XmlSerializerWrapper.DeserializeObject<LegacyDocumentMetadataDao>(documentElement.ToString());

            if (document.Name is null)
            {
                return null;
            }

            // A missing id, read as Guid.Empty, gets a fresh Guid, so two reads of the same
            // id-less element produce different ids.
            Guid id = document.Id == Guid.Empty ? Guid.NewGuid() : document.Id;
            // Groups are matched by exact name; with no match the group id becomes Guid.Empty.
            DocumentGroupDao group = documentGroups.FirstOrDefault(group => group.Name == document.Group);

            // For storage type, true gives CustomXml, false gives FileSystem and null gives
            // Unknown. modifiedBy reuses the importer, and the checksum and storage locations
            // start empty.
            return new DocumentMetadataDao(
                id: id,
                documentGroupId: group?.Id ?? Guid.Empty,
                name: document.Name,
                path: document.Path,
                relativePath: document.RelativePath,
                storageType: isEmbedded.HasValue
                        ? (isEmbedded.Value ? StorageType.CustomXml : StorageType.FileSystem)
                        : StorageType.Unknown,
                importedBy: document.ImportedBy,
                importedAt: document.ImportedAt,
                password: document.Password,
                compressed: document.Compressed,
                storageLocations: new Dictionary<string, List<string>>(),
                checksum: string.Empty,
                modifiedBy: document.ImportedBy,
                retention: null);
        }
    }
}
