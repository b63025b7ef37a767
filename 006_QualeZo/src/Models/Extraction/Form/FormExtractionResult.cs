/*
 * Collects extracted form values under one header and type; the value list starts empty rather
 * than null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QualeZo.Models.Extraction.Form
{
    public class FormExtractionResult
    {
        public string Header { get; set; }

        public string Type { get; set; }

        public List<FormExtractionValue> ExtractedValues { get; set; } = new List<FormExtractionValue>();
    }
}
