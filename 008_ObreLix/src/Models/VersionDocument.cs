/*
 * Plain data holder for a document's id, name, file path and import time.
 */
using System;

namespace ObreLix.Models
{
    public class VersionDocument
    {
        public string DocumentId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public DateTime ImportedAt { get; set; }
    }
}
