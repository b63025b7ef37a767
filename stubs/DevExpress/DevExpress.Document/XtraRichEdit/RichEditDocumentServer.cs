// Stand-in for DevExpress.XtraRichEdit.RichEditDocumentServer (LoadDocument, HtmlText, Document.Unit,
// Document.Sections[i].Margins, ExportToPdf), DevExpress.XtraRichEdit.DocumentFormat, DevExpress.XtraRichEdit.API.Native
// and DevExpress.Office.DocumentUnit that 006 calls. The document's text (docx through DocumentFormat.OpenXml, rtf, odt,
// html, plain text) is laid out in paragraphs on PDF pages; formatting and images are not kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DevExpress.Office;
using DevExpress.Pdf.Drawing;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraRichEdit.API.Native;
using DocumentFormat.OpenXml.Packaging;
using OpenXmlElement = DocumentFormat.OpenXml.OpenXmlElement;
using Wp = DocumentFormat.OpenXml.Wordprocessing;

namespace DevExpress.Office
{
    /// <summary>
    /// This stub has only Document and Millimeter; the DevExpress enum also has Inch, Centimeter
    /// and Point.
    /// </summary>
    public enum DocumentUnit
    {
        Document,
        Millimeter
    }
}

namespace DevExpress.XtraRichEdit
{
    public enum DocumentFormat
    {
        PlainText,
        Rtf,
        Html,
        OpenXml,
        OpenDocument
    }

    public class RichEditDocumentServer : IDisposable
    {
        private const double FontSize = 11;

        public Document Document { get; private set; } = new Document(new List<string>());

        /// <summary>
        /// Setting HTML replaces the document by the HTML's text, with rows, paragraphs and breaks as lines.
        /// </summary>
        public string HtmlText
        {
            // HtmlText can only be set in this stub; the DevExpress property also returns the
            // document as HTML.
            set => Document = new Document(HtmlToText(value ?? string.Empty).Split('\n').ToList());
        }

        /// <summary>
        /// The format is told by the file's content (rtf, docx, odt), else by its extension (html), else plain text.
        /// </summary>
        public void LoadDocument(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            string head = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 8));
            string extension = Path.GetExtension(path).ToLowerInvariant();
            DocumentFormat format = head.StartsWith("{\\rtf") ? DocumentFormat.Rtf
                : head.StartsWith("PK") ? (extension == ".odt" ? DocumentFormat.OpenDocument : DocumentFormat.OpenXml)
                : extension is ".htm" or ".html" or ".xhtml" ? DocumentFormat.Html
                : DocumentFormat.PlainText;
            // Binary Word 97-2003 files throw here, while the DevExpress server reads them
            // (DocumentFormat.Doc).
            if (bytes.Length > 3 && bytes[0] == 0xD0 && bytes[1] == 0xCF && bytes[2] == 0x11 && bytes[3] == 0xE0)
            {
                throw new NotSupportedException("Binary Word 97-2003 documents cannot be read: " + path);
            }

            LoadDocument(path, format);
        }

        public void LoadDocument(string path, DocumentFormat format)
        {
            switch (format)
            {
                case DocumentFormat.OpenXml:
                    LoadDocx(path);
                    break;
                case DocumentFormat.OpenDocument:
                    using (ZipArchive zip = ZipFile.OpenRead(path))
                    using (Stream content = zip.GetEntry("content.xml").Open())
                    {
                        Document = new Document(XDocument.Load(content).Descendants().Where(e => e.Name.LocalName is "p" or "h").Select(e => e.Value).ToList());
                    }

                    break;
                case DocumentFormat.Rtf:
                    Document = new Document(RtfToText(File.ReadAllText(path, Encoding.Latin1)).Split('\n').ToList());
                    break;
                case DocumentFormat.Html:
                    HtmlText = File.ReadAllText(path);
                    break;
                default:
                    Document = new Document(File.ReadAllText(path).Replace("\r\n", "\n").Split('\n').ToList());
                    break;
            }
        }

        public void ExportToPdf(string path, PdfExportOptions options)
        {
            using FileStream stream = new(path, FileMode.Create);
            ExportToPdf(stream, options);
        }

        /// <summary>
        /// Writes the paragraphs word-wrapped in 11 pt Helvetica within the first section's page size and margins.
        /// </summary>
        public void ExportToPdf(Stream stream, PdfExportOptions options)
        {
            Section section = Document.Sections[0];
            double width = section.PageWidthPoints - section.Margins.LeftPoints - section.Margins.RightPoints;
            double lineHeight = FontSize * 1.2;
            TextPdfWriter writer = new();
            double y = double.MaxValue;
            foreach (string paragraph in Document.Paragraphs)
            {
                foreach (string line in TextWrap.Lines(paragraph.Replace("\t", "    "), width, text => TextPdfWriter.Measure(text, FontSize)))
                {
                    if (y + lineHeight > section.PageHeightPoints - section.Margins.BottomPoints)
                    {
                        writer.NewPage(section.PageWidthPoints, section.PageHeightPoints);
                        y = section.Margins.TopPoints;
                    }

                    writer.Text(section.Margins.LeftPoints, y, FontSize, line);
                    y += lineHeight;
                }
            }

            if (writer.PageCount == 0)
            {
                writer.NewPage(section.PageWidthPoints, section.PageHeightPoints);
            }

            // Only the producer and compression are taken from the options here; the DevExpress
            // export applies the other options too.
            writer.Save(stream, options?.DocumentOptions.Producer, options?.Compressed ?? true);
        }

        /// <summary>
        /// Lets go of the loaded text.
        /// </summary>
        public void Dispose()
        {
            Document = new Document(new List<string>());
        }

        private void LoadDocx(string path)
        {
            using WordprocessingDocument docx = WordprocessingDocument.Open(path, false);
            Wp.Body body = docx.MainDocumentPart.Document.Body;
            List<string> paragraphs = new();
            foreach (OpenXmlElement element in body.Elements())
            {
                if (element is Wp.Paragraph paragraph)
                {
                    paragraphs.AddRange(ParagraphText(paragraph).Split('\n'));
                }
                else if (element is Wp.Table table)
                {
                    paragraphs.AddRange(table.Elements<Wp.TableRow>().Select(row =>
                        string.Join("    ", row.Elements<Wp.TableCell>().Select(cell => string.Join(" ", cell.Descendants<Wp.Paragraph>().Select(ParagraphText))))));
                }
            }

            Document = new Document(paragraphs);
            Wp.SectionProperties properties = body.Elements<Wp.SectionProperties>().LastOrDefault();
            Wp.PageSize size = properties?.GetFirstChild<Wp.PageSize>();
            Wp.PageMargin margin = properties?.GetFirstChild<Wp.PageMargin>();
            Section section = Document.Sections[0];
            if (size?.Width != null && size.Height != null)
            {
                section.PageWidthPoints = size.Width.Value / 20.0;
                section.PageHeightPoints = size.Height.Value / 20.0;
            }

            if (margin?.Left != null && margin.Right != null && margin.Top != null && margin.Bottom != null)
            {
                section.Margins.SetPoints(margin.Left.Value / 20.0, margin.Top.Value / 20.0, margin.Right.Value / 20.0, margin.Bottom.Value / 20.0);
            }
        }

        private static string ParagraphText(Wp.Paragraph paragraph)
        {
            StringBuilder text = new();
            foreach (OpenXmlElement element in paragraph.Descendants())
            {
                text.Append(element switch
                {
                    Wp.Text t => t.Text,
                    Wp.TabChar => "\t",
                    Wp.Break or Wp.CarriageReturn => "\n",
                    _ => string.Empty
                });
            }

            return text.ToString();
        }

        private static string HtmlToText(string html)
        {
            html = Regex.Replace(html, @"\s+", " ");
            html = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>", string.Empty, RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<br\s*/?>|</?(p|div|tr|li|table|h[1-6])\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"</t[dh]\s*>", "\t", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<[^>]*>", string.Empty);
            html = string.Join("\n", WebUtility.HtmlDecode(html).Split('\n').Select(line => line.Trim(' ')));
            return Regex.Replace(html, @"\n{3,}", "\n\n").Trim('\n');
        }

        /// <summary>
        /// The text of an RTF file: destinations that hold no body text (font and colour tables, pictures, ...) are
        /// skipped, \par and \line end lines, \tab and \cell give tabs, \'hh and \uN give characters.
        /// </summary>
        private static string RtfToText(string rtf)
        {
            string[] hidden = { "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer", "listtable", "listoverridetable", "rsidtbl", "generator", "themedata", "colorschememapping", "latentstyles", "datastore", "xmlnstbl", "object" };
            StringBuilder text = new();
            Stack<bool> groups = new();
            bool skip = false;
            int i = 0;
            while (i < rtf.Length)
            {
                char c = rtf[i++];
                if (c == '{')
                {
                    groups.Push(skip);
                }
                else if (c == '}')
                {
                    skip = groups.Count > 0 && groups.Pop();
                }
                else if (c != '\\')
                {
                    if (!skip && c != '\r' && c != '\n')
                    {
                        text.Append(c);
                    }
                }
                else if (i < rtf.Length && rtf[i] is '\\' or '{' or '}')
                {
                    if (!skip)
                    {
                        text.Append(rtf[i]);
                    }

                    i++;
                }
                else if (i < rtf.Length && rtf[i] == '\'')
                {
                    if (!skip && i + 2 < rtf.Length)
                    {
                        text.Append(Encoding.Latin1.GetString(new[] { Convert.ToByte(rtf.Substring(i + 1, 2), 16) }));
                    }

                    i += 3;
                }
                else if (i < rtf.Length && rtf[i] == '*')
                {
                    skip = true;
                    i++;
                }
                else
                {
                    Match word = Regex.Match(rtf.Substring(i, Math.Min(40, rtf.Length - i)), @"^([a-z]*)(-?\d*) ?");
                    i += Math.Max(1, word.Length);
                    string name = word.Groups[1].Value;
                    if (hidden.Contains(name))
                    {
                        skip = true;
                    }
                    else if (!skip)
                    {
                        text.Append(name switch
                        {
                            "par" or "line" or "row" or "sect" or "page" => "\n",
                            "tab" or "cell" => "\t",
                            "u" => ((char)(short)int.Parse(word.Groups[2].Value)).ToString(),
                            _ => string.Empty
                        });
                        if (name == "u" && i < rtf.Length)
                        {
                            // The plain-text substitute that follows a \u character is dropped.
                            i += rtf[i] == '\\' && i + 1 < rtf.Length && rtf[i + 1] == '\'' ? 4 : rtf[i] == '\\' || rtf[i] == '{' || rtf[i] == '}' ? 0 : 1;
                        }
                    }
                }
            }

            return text.ToString();
        }
    }
}

namespace DevExpress.XtraRichEdit.API.Native
{
    /// <summary>
    /// The loaded text, one entry a paragraph, and its sections (one, Letter size, 1 inch margins unless the file says otherwise).
    /// </summary>
    public class Document
    {
        internal Document(List<string> paragraphs)
        {
            Paragraphs = paragraphs;
            Sections = new List<Section> { new Section(this) };
        }

        internal List<string> Paragraphs { get; }

        /// <summary>
        /// The unit in which margins are set.
        /// </summary>
        public DocumentUnit Unit { get; set; } = DocumentUnit.Document;

        public IList<Section> Sections { get; }

        /// <summary>
        /// A document unit is 1/300 inch.
        /// </summary>
        internal double PointsPerUnit => Unit == DocumentUnit.Millimeter ? 72 / 25.4 : 72.0 / 300;
    }

    public class Section
    {
        internal Section(Document document)
        {
            Margins = new SectionMargins(document);
        }

        public SectionMargins Margins { get; }

        internal double PageWidthPoints { get; set; } = 612;

        internal double PageHeightPoints { get; set; } = 792;
    }

    public class SectionMargins
    {
        private readonly Document document;

        internal SectionMargins(Document document)
        {
            this.document = document;
        }

        internal double LeftPoints { get; private set; } = 72;

        internal double TopPoints { get; private set; } = 72;

        internal double RightPoints { get; private set; } = 72;

        internal double BottomPoints { get; private set; } = 72;

        /// <summary>
        /// These margins can only be set here; DevExpress margins can also be read back in the
        /// document's unit.
        /// </summary>
        public float Left
        {
            set => LeftPoints = value * document.PointsPerUnit;
        }

        public float Top
        {
            set => TopPoints = value * document.PointsPerUnit;
        }

        public float Right
        {
            set => RightPoints = value * document.PointsPerUnit;
        }

        public float Bottom
        {
            set => BottomPoints = value * document.PointsPerUnit;
        }

        internal void SetPoints(double left, double top, double right, double bottom)
        {
            (LeftPoints, TopPoints, RightPoints, BottomPoints) = (left, top, right, bottom);
        }
    }
}
