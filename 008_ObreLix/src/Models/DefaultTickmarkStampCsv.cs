/*
 * CsvHelper row for one default tickmark stamp, which binds the type, status, text and color
 * header columns and keeps each value as a raw string.
 */
using CsvHelper.Configuration.Attributes;

namespace ObreLix.Models
{
    public class DefaultTickmarkStampCsv
    {
        [Name("type")]
        public string Type { get; set; }
        [Name("status")]
        public string Status { get; set; }
        [Name("text")]
        public string Text { get; set; }
        [Name("color")]
        public string Color { get; set; }
    }
}
