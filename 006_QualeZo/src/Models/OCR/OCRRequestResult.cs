/*
 * Result of one numbered OCR request: an error string and the raw JSON token.
 */
using Newtonsoft.Json.Linq;

namespace QualeZo.Models.OCR
{
    public class OCRRequestResult
    {
        public int RequestNum { get; set; }
        public string Error { get; set; }
        public JToken RawResults { get; set; }
    }
}
