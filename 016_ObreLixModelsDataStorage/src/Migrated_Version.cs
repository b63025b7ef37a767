/*
 * Defines the XML shape of a migrated review entry. Scalar values are written as attributes.
 * Rectangles are written as child elements. Notes and context items are written as wrapped arrays.
 * ReviewItemContext inherits every field, so a context entry also carries its own ContextItems
 * list.
 */
using System;
using System.Collections.Generic;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Models.DataStorage.Interfaces;
using System.Xml.Serialization;

namespace ObreLix.Models.DataStorage
{
    [XmlRoot]
    public class ReviewItemBase
    {
        [XmlAttribute]
        public Guid ItemId { get; set; }
        [XmlElement]
        public ReviewItemLocation TargetLocation { get; set; }
        [XmlAttribute]
        public decimal Amount { get; set; }
        [XmlAttribute]
        public int PageNumber { get; set; }
        [XmlAttribute]
        public string FileName { get; set; }
        [XmlElement]
        public ReviewItemLocation Target { get; set; }
        [XmlAttribute]
        public ReviewStatus Status { get; set; }
        [XmlAttribute]
        public ReviewType ReviewType { get; set; }
        /// <summary>
        /// Serialized as a Notes element containing one Note element per integer.
        /// </summary>
        [XmlArray("Notes"), XmlArrayItem("Note")]
        public int[] Notes { get; set; }
        [XmlArray("ContextItems"), XmlArrayItem("ReviewItemContext")]
        public List<ReviewItemContext> ContextItems { get; set; }
        [XmlAttribute]
        public string Comment { get; set; }
    }

    [XmlRoot]
    public class ReviewItemContext : ReviewItemBase
    {
        /// <summary>
        /// MigrateContextItemsToReviewItemContextObject does not set this, so migrated contexts
        /// write false.
        /// </summary>
        [XmlAttribute]
        public bool IsNavigationOnly { get; set; }
        /// <summary>
        /// Read back instead of Amount when an internal-consistency context is rebuilt.
        /// </summary>
        [XmlAttribute]
        public string IndexValue { get; set; }
    }
}
