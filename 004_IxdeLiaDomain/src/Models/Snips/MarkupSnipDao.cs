/*
 * A point markup with a color, markup kind, font size and text. Type is always SnipType.Markup,
 * and the constructor passes the same x and y twice. The arrow start and end coordinates are not
 * constructor parameters, so they stay 0 unless set afterward.
 */
using System;
using IxdeLia.Domain.Enums;
using Newtonsoft.Json;
using System.Drawing;

namespace IxdeLia.Domain.Models.Snips
{
    public class MarkupSnipDao : BaseSnipDao
    {
        protected MarkupSnipDao()
        {
            // used for serialization
        }

        /// <summary>
        /// Color is a System.Drawing.Color. How it appears in JSON depends on the serializer
        /// settings in use.
        /// </summary>
        public MarkupSnipDao(Guid id, Guid documentId, Color color, MarkupSnipType markupType, int fontSize, int pageNumber, float x1, float y1, string content) 
            : base(id, documentId, SnipType.Markup, pageNumber, x1, x1, y1, y1)
        {
            MarkupType = markupType;
            Color = color;
            FontSize = fontSize;
            Content = content;
        }

        [JsonProperty(PropertyName = "markupType")]
        public MarkupSnipType MarkupType { get; set; }

        [JsonProperty(PropertyName = "color")]
        public Color Color { get; set; }

        [JsonProperty(PropertyName = "fontSize")]
        public int FontSize { get; set; }

        [JsonProperty(PropertyName = "content")]
        public string Content { get; set; }

        /// <summary>
        /// The four arrow fields are written to JSON even when unset, as 0.
        /// </summary>
        [JsonProperty(PropertyName = "arrowStartX")]
        public float ArrowStartX { get; set; }

        [JsonProperty(PropertyName = "arrowStartY")]
        public float ArrowStartY { get; set; }

        [JsonProperty(PropertyName = "arrowEndX")]
        public float ArrowEndX { get; set; }

        [JsonProperty(PropertyName = "arrowEndY")]
        public float ArrowEndY { get; set; }
    }
}
