/*
 * Holds a document's metadata for JSON with camel-case names: id and group, file name and paths,
 * storage type and locations, importing and modifying users, checksum, password, compression flag
 * and retention. LegacyDocumentMetadataMapster reads only the id, name, paths, importer, import
 * time, password and compression flag; the group name reaches the legacy object as a separate
 * argument, and the remaining fields have no legacy counterpart.
 */
using System;
using System.Collections.Generic;
using IxdeLia.Domain.Enums;
using Newtonsoft.Json;

namespace IxdeLia.Domain.Models.Documents
{
    public class DocumentMetadataDao : IDao
    {
        /// <summary>
        /// Every argument is stored as given; the dictionary and retention object are kept by
        /// reference, so later changes by the caller show here.
        /// </summary>
        public DocumentMetadataDao(Guid id, Guid documentGroupId, string name, string path, string relativePath,
            StorageType storageType, string importedBy, DateTime importedAt, string password, bool compressed,
            Dictionary<string, List<string>> storageLocations, string checksum, string modifiedBy, RetentionDao retention)
        {
            Id = id;
            DocumentGroupId = documentGroupId;
            Name = name;
            Path = path;
            RelativePath = relativePath;
            StorageType = storageType;
            ImportedBy = importedBy;
            ImportedAt = importedAt;
            Password = password;
            Compressed = compressed;
            StorageLocations = storageLocations;
            Checksum = checksum;
            ModifiedBy = modifiedBy;
            Retention = retention;
        }

        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "documentGroupId")]
        public Guid DocumentGroupId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        [JsonProperty(PropertyName = "relativePath")]
        public string RelativePath { get; set; }

        [JsonProperty(PropertyName = "storageType")]
        public StorageType StorageType { get; set; }

        [JsonProperty(PropertyName = "importedBy")]
        public string ImportedBy { get; set; }

        [JsonProperty(PropertyName = "modifiedBy")]
        public string ModifiedBy { get; set; }

        [JsonProperty(PropertyName = "importedAt")]
        public DateTime ImportedAt { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "compressed")]
        public bool Compressed { get; set; }

        /// <summary>
        /// Each key maps to a list of strings; nothing here checks for null, empty or duplicate
        /// entries.
        /// </summary>
        [JsonProperty(PropertyName = "storageLocations")]
        public Dictionary<string, List<string>> StorageLocations { get; set; }

        [JsonProperty(PropertyName = "checksum")]
        public string Checksum { get; set; }

        /// <summary>
        /// Holds a retention kind and an optional date; RetentionDao's parameterless constructor
        /// gives NotSet with no date.
        /// </summary>
        [JsonProperty(PropertyName = "retention")]
        public RetentionDao Retention { get; set; }
    }
}
