namespace IxdeLia.AzureDocumentIntelligence.Models.Result
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Only a subset of the service result is mapped; other JSON fields are ignored on
    /// deserialization.
    /// </summary>
    public class AnalyzeResult
    {
        [JsonProperty("apiVersion")]
        public string ApiVersion { get; set; }

        [JsonProperty("modelId")]
        public string ModelId { get; set; }

        /// <summary>
        /// Tells how Span offsets and lengths count characters in Content.
        /// </summary>
        [JsonProperty("stringIndexType")]
        public string StringIndexType { get; set; }

        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("pages")]
        public List<Page> Pages { get; set; }
    }

    public class BoundingRegion
    {
        [JsonProperty("pageNumber")]
        public int PageNumber { get; set; }

        /// <summary>
        /// Flat list of coordinates, x and y alternating, in the page's Unit.
        /// </summary>
        [JsonProperty("polygon")]
        public List<float> Polygon { get; set; }
    }

    public class Line
    {
        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("polygon")]
        public List<float> Polygon { get; set; }

        [JsonProperty("spans")]
        public List<Span> Spans { get; set; }
    }

    /// <summary>
    /// Width, Height and polygons share the unit named in Unit; Angle gives the page's rotation.
    /// </summary>
    public class Page
    {
        [JsonProperty("pageNumber")]
        public int PageNumber { get; set; }

        [JsonProperty("angle")]
        public float Angle { get; set; }

        [JsonProperty("width")]
        public float Width { get; set; }

        [JsonProperty("height")]
        public float Height { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        [JsonProperty("words")]
        public List<Word> Words { get; set; }

        [JsonProperty("lines")]
        public List<Line> Lines { get; set; }

        [JsonProperty("spans")]
        public List<Span> Spans { get; set; }
    }

    /// <summary>
    /// Offset and Length index into AnalyzeResult.Content, so Content.Substring(Offset, Length)
    /// gives the spanned text.
    /// </summary>
    public class Span
    {
        [JsonProperty("offset")]
        public int Offset { get; set; }

        [JsonProperty("length")]
        public int Length { get; set; }
    }

    public class Word
    {
        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("polygon")]
        public List<float> Polygon { get; set; }

        [JsonProperty("confidence")]
        public float Confidence { get; set; }

        [JsonProperty("span")]
        public Span Span { get; set; }
    }
}
