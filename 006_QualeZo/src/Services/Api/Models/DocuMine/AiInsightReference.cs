/*
 * Describes where an answer came from: a file, a page and the quoted text, plus snip regions with
 * integer corner values, each with its own page and text. SnipsCoordinates has no initializer, so
 * it is null when the JSON leaves it out.
 */
using System.Collections.Generic;

namespace QualeZo.Services.Api.Models.DocuMine
{
    public class AiInsightReference
    {
        public string PdfEmbeddingId { get; set; }
        public string FileName { get; set; }
        public int PageNumber { get; set; }
        public string ReferenceText { get; set; }
        public List<DocumineAnswerReferenceSnipInformation> SnipsCoordinates { get; set; }
    }
    
    public class DocumineAnswerReferenceSnipInformation
    {
        public int PageNumber { get; set; }
        public int X1 { get; set; }
        public int Y1 { get; set; }
        public int X2 { get; set; }
        public int Y2 { get; set; }
        public string Text { get; set; }
    }
}
