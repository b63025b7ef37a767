/*
 * Holds a document group's id and name, written to JSON as id and name;
 * LegacyDocumentGroupDaoMapster copies both into the legacy group.
 */
using System;
using Newtonsoft.Json;

namespace IxdeLia.Domain.Models.Documents
{
    public class DocumentGroupDao : IDao
    {
        public DocumentGroupDao(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }
}
