/*
 * Holds a detected page region with its label and optional confidence, and turns it into a plain
 * TextSnip for the rest of the model.
 */
using System;
namespace QualeZo.Models;

public class AzureResultSnip : Snip
{
    public string Label { get; set; }
    public float? Confidence { get; set; }

    public AzureResultSnip(Guid guid, Guid documentId, string fileName, string snipName, int pageNumber, float x1, float y1, float x2, float y2, string label, float? confidence) : base(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2)
    {
        Label = label;
        Confidence = confidence;
    }

    /// <summary>
    /// The copy gets a new guid and an empty snip name but the same document, file, page, box and
    /// text; Label and Confidence are not carried over.
    /// </summary>
    public virtual Snip ToSnip()
    {
        var snip = SnipFactory(typeof(TextSnip), Guid.NewGuid(), DocumentId, FileName, string.Empty, PageNumber, X1, Y1, X2, Y2);
        snip.Text = Text;
        return snip;
    }
}
