/*
 * Pairs a document with its extraction snips grouped under field names. The constructor keeps the
 * caller's dictionary itself, so later changes to it show through SnipsByField.
 */
using System.Collections.Generic;
using QualeZo.Models;

namespace QualeZo
{
    public class DocumentExtractions
    {
        public Document Document { get; }

        public IReadOnlyDictionary<string, List<AzureResultSnip>> SnipsByField { get; }

        public DocumentExtractions(Document document, Dictionary<string, List<AzureResultSnip>> snipsByField)
        {
            SnipsByField = snipsByField;
            Document = document;
        }
    } 
}
