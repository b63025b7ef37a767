/*
 * CsvHelper row for one custom tickmark stamp, which binds the lower-case name, status and text
 * columns to string properties.
 */
using CsvHelper.Configuration.Attributes;

namespace ObreLix.Models
{
    public class CustomTickmarkStampCsv
    {
        [Name("name")]
        public string Name { get; set; }

        [Name("status")]
        public string Status { get; set; }

        [Name("text")]
        public string Text { get; set; }
    }
}
