/*
 * Holds one extracted form value together with an anchored extraction.
 */
namespace QualeZo.Models.Extraction.Form
{
    public class FormExtractionPairValueTuple
    {
        public FormExtractionValue ExtractionValue { get; set; }
        public AnchoredExtraction Extraction { get; set; }
    }
}
