/*
 * Project-level record that CreateMigratedProjectMetadata writes to ProjectMetadata.xml in the
 * project folder. Its version names are written as VersionFileName items inside a VersionFileNames
 * wrapper.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObreLix.Models.DataStorage
{
    [XmlRoot]
    public class ProjectMetadata
    {
        [XmlElement]
        public string Id { get; set; }
        [XmlElement]
        public string Name { get; set; }

        [XmlElement]
        public string ThumbnailPath { get; set; }
        [XmlElement]
        public DateTime Created { get; set; }
        [XmlElement]
        public DateTime Updated { get; set; }
        [XmlArray("VersionFileNames"), XmlArrayItem("VersionFileName")]
        public List<string> VersionFileNames { get; set; }
    }
}
