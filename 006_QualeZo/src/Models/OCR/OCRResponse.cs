/*
 * Overall OCR outcome: success and cancellation flags, a message, and the recognized pages for
 * each document.
 */
using IxdeLia.Index.Processor.Interfaces;
using System.Collections.Generic;

namespace QualeZo.Models.OCR
{
    public class OCRResponse
    {
        public bool Success { get; set; }
        public bool Cancelled { get; set; } = false;
        public string ResponseMessage { get; set; }
        /// <summary>
        /// Stays null until it is assigned.
        /// </summary>
        public Dictionary<Document, List<IAzurePage>> AzurePages { get; set; }
    }
}
