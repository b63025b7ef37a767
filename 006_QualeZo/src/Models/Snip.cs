/*
 * Base model for a rectangle on one page of a document file, holding its corners, text and a
 * one-level tree of sub-snips. AttachSnip flattens any attached hierarchy onto the parent, so
 * RootSnip and GetAllSnips look only one level up and down. SnipFactory maps a Type onto its
 * constructor, and Clone, ConvertToType and the rectangle-based creators all go through it.
 * Colours default to the parent's, overlap tests normalize corner order first, and a blank name is
 * replaced by one built from the file name and page.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using IxdeLia.Domain.Enums;
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Interfaces;
using QualeZo.Models.Documents;
using QualeZo.Models.Snips;
using QualeZo.Utils;
using Document = QualeZo.Models.Document;
using DevExpress.Pdf;
using IndexType = IxdeLia.Index.Processor.Models.IndexType;

namespace QualeZo.Models
{
    public class Snip : IConvertableToRectangleF, INotifyPropertyChanged
    {

        /// <summary>
        /// Each thread gets its own Random, seeded from SeedRandom, because one System.Random
        /// instance is not safe to share across threads during name generation.
        /// </summary>
        private static readonly ThreadLocal<Random> rng = new ThreadLocal<Random>(() => new Random(SeedRandom.Next()));
        /// <summary>
        /// Cache from raw file name to its sanitized form, shared by all snips; it is thread-safe,
        /// so concurrent GenerateSnipName calls can read and fill it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> formattedFileNames = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Types absent here, such as ReviewSnip, SelectionSnip, ReferenceSearchSnip and Snip
        /// itself, are reported as Text by GetSnipTypeByType, and GetTypeBySnip falls back to
        /// TextSnip for a SnipType not listed.
        /// </summary>
        private static readonly Dictionary<Type, SnipType?> TypeToSnipTypeMapping = new Dictionary<Type, SnipType?>
        {
            { typeof(CommentSnip), SnipType.Comment },
            { typeof(ExceptionSnip), SnipType.Exception },
            { typeof(RedactionSnip), SnipType.Redaction },
            { typeof(SumSnip), SnipType.Sum },
            { typeof(TableSnip), SnipType.Table },
            { typeof(TextSnip), SnipType.Text },
            { typeof(ValidationSnip), SnipType.Validation },
            { typeof(SearchSnip), SnipType.Search },
            { typeof(MarkupSnip), SnipType.Markup },
            { typeof(AnswerSnip), SnipType.Answer }
        };

        public readonly Guid Guid;
        
        

        public Snip(Guid guid, Guid documentId, string fileName, string snipName, int pageNumber, float x1, float y1,
            float x2, float y2)
        {
            this.Guid = guid;
            this.DocumentId = documentId;
            this.FileName = fileName;
            this.PageNumber = pageNumber;
            
            // A null, empty or whitespace name is replaced by a generated one, which is why
            // FileName and PageNumber are assigned first: GenerateSnipName reads both, and a null
            // FileName makes its dictionary lookup throw ArgumentNullException.
            this.SnipName = string.IsNullOrWhiteSpace(snipName)
                ? this.GenerateSnipName()
                : snipName;
            
            this.X1 = x1;
            this.Y1 = y1;
            this.X2 = x2;
            this.Y2 = y2;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid DocumentId { get; set; }

        public string SnipName { get; set; }

        public string FileName { get; set; }

        public int PageNumber { get; set; }

        public float X1 { get; set; }

        public float Y1 { get; set; }

        public float X2 { get; set; }

        public float Y2 { get; set; }

        public Snip ParentSnip { get; set; }

        public List<Snip> SubSnips { get; } = new List<Snip>();

        public string Text { get; set; }

        public string LocalizedText { get; set; }

        public bool Selected { get; set; }

        public bool SelectedFromReference { get; set; }

        public bool SelectedDirectOrReference => Selected || SelectedFromReference;

        public double DistanceFromTop { get; set; }
        
        public IndexType IndexType { get; set; }

        public virtual bool Writable => false;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual string CombinedText()
        {
            return this.Text;
        }

        public bool HasSubSnip(Snip subSnip)
        {
            if (subSnip == null)
            {
                return false;
            }

            lock (this.SubSnips)
            {
                return this.SubSnips.Contains(subSnip);
            }
        }

        /// <summary>
        /// Reparents subsnip under this snip and gives it this snip's name. It then lifts subsnip's
        /// own children directly under this snip and empties subsnip's list, so the tree stays one
        /// level deep. Example: attaching B, which holds C, to A leaves A.SubSnips as [B, C], both
        /// with parent A and A's name, and B with no children.
        /// </summary>
        public void AttachSnip(Snip subsnip)
        {
            if (subsnip == null)
            {
                throw new ArgumentNullException(nameof(subsnip));
            }

            lock (this.SubSnips)
            {
                // ParentSnip is set even when the snip is already attached; only a new child is
                // renamed and added, so duplicates never enter the list.
                subsnip.ParentSnip = this;

                if (!this.SubSnips.Contains(subsnip))
                {
                    subsnip.SnipName = this.SnipName;
                    this.SubSnips.Add(subsnip);
                }
            }

            // Each grandchild is attached to this snip in turn, which also lifts its own children,
            // so a hierarchy of any depth collapses to one level.
            foreach (Snip snip in subsnip.SubSnips)
            {
                snip.SnipName = this.SnipName;
                this.AttachSnip(snip);
            }

            subsnip.SubSnips.Clear();
        }

        /// <summary>
        /// Does nothing for a snip that is not a direct child. Otherwise it removes the snip, also
        /// removes each of that snip's children if they are directly attached here, and clears its
        /// list; ParentSnip on the removed snips is left as it was.
        /// </summary>
        public void DetachSnip(Snip subsnip)
        {
            if (subsnip == null)
            {
                throw new ArgumentNullException(nameof(subsnip));
            }

            lock (this.SubSnips)
            {
                if (!this.SubSnips.Contains(subsnip))
                {
                    return;
                }

                this.SubSnips.Remove(subsnip);

                foreach (Snip snip in subsnip.SubSnips)
                {
                    this.DetachSnip(snip);
                }

                subsnip.SubSnips.Clear();
            }
        }

        /// <summary>
        /// Normalizes reversed corners: X1 = 50 and X2 = 10 give x = 10 and width = 40, so the
        /// rectangle is the same whichever corner was stored first.
        /// </summary>
        public RectangleF ToRectangleF()
        {
            var x = Math.Min(this.X1, this.X2);
            var y = Math.Min(this.Y1, this.Y2);
            var width = Math.Abs(this.X2 - this.X1);
            var height = Math.Abs(this.Y2 - this.Y1);
            return new RectangleF(Convert.ToSingle(x), Convert.ToSingle(y), Convert.ToSingle(width), Convert.ToSingle(height));
        }

        public string GenerateSnipName()
        {
            string formattedFileName;
            if (formattedFileNames.ContainsKey(this.FileName))
            {
                formattedFileName = formattedFileNames[this.FileName];
            }
            else
            {
                // Keeps only digits, ASCII letters, spaces, underscores and dots, then turns
                // spaces into underscores: "Annual Report (2).pdf" becomes "Annual_Report_2.pdf".
                formattedFileName = Regex.Replace(this.FileName, "[^0-9a-zA-Z _.]", "").Replace(" ", "_");
                formattedFileNames[this.FileName] = formattedFileName;
            }

            // The file part is cut to at most 100 characters. With page 3 the result is
            // "DS_Annual_Report_2.pdf_page.3_" followed by a random number from 1 to 999999999, so
            // two names can coincide.
            var maxPartOfFileNameLength = Math.Min(formattedFileName.Length, 100);
            return $"DS_{formattedFileName.Substring(0, maxPartOfFileNameLength)}_page.{PageNumber}_{rng.Value.Next(1, 1000000000)}";
        }

        public void SetTextManually(string text)
        {
            this.Text = text;
        }

        /// <summary>
        /// The mapping stores nullable values, and ToString on them yields the enum name, e.g.
        /// "Sum" for a SumSnip; unmapped types yield "Text".
        /// </summary>
        public string GetSnipTypeByType()
        {
            return TypeToSnipTypeMapping.TryGetValue(this.GetType(), out var value)
                ? value.ToString()
                : Enum.GetName(typeof(SnipType), SnipType.Text);
        }

        /// <summary>
        /// When no entry matches, FirstOrDefault on the dictionary returns a default pair whose Key
        /// is null, and that null falls back to TextSnip.
        /// </summary>
        public static Type GetTypeBySnip(SnipType snipType)
        {
            return TypeToSnipTypeMapping.FirstOrDefault(x => x.Value == snipType).Key ?? typeof(TextSnip);
        }

        public virtual XElement AddSubTypeXML(System.Xml.Linq.XElement element)
        {
            return element;
        }

        /// <summary>
        /// Compares file, page and each corner rounded to two decimals, without normalizing corner
        /// order: 10.004 and 10.001 both become 10.00 and match, while 10.006 and 10.004 become
        /// 10.01 and 10.00 and do not. A null otherSnip throws.
        /// </summary>
        public bool EqualsLocation(Snip otherSnip)
        {
            return this.FileName == otherSnip.FileName
                   && this.PageNumber == otherSnip.PageNumber
                   && Math.Round(this.X1, 2) == Math.Round(otherSnip.X1, 2)
                   && Math.Round(this.X2, 2) == Math.Round(otherSnip.X2, 2)
                   && Math.Round(this.Y1, 2) == Math.Round(otherSnip.Y1, 2)
                   && Math.Round(this.Y2, 2) == Math.Round(otherSnip.Y2, 2);
        }

        /// <summary>
        /// Make sure coordinates are a top-left to bottom-right transformation, not the oposite.
        /// </summary>
        public void MinMaxCoordinates()
        {
            if (this.X1 > this.X2)
            {
                (this.X1, this.X2) = (this.X2, this.X1);
            }

            if (this.Y1 > this.Y2)
            {
                (this.Y1, this.Y2) = (this.Y2, this.Y1);
            }
        }

        /// <summary>
        /// Keeps the concrete type and sub-snips but gives this snip a new Guid; converted
        /// sub-snips keep their own Guids.
        /// </summary>
        public object Clone()
        {
            return this.ConvertToType(this.GetType(), Guid.NewGuid());
        }

        /// <summary>
        /// Rebuilds the snip through SnipFactory as the given type, so only the constructor fields
        /// plus Text and IndexType carry over, and flags such as Selected are not copied. For a
        /// type SnipFactory does not handle, it returns null and the UpdateText call then throws.
        /// </summary>
        public object ConvertToType(Type type, Guid? newGuid = null)
        {
            var convertedSnip = SnipFactory(type, newGuid ?? this.Guid, this.DocumentId, this.FileName, this.SnipName, this.PageNumber,
                this.X1, this.Y1, this.X2, this.Y2);
            convertedSnip.UpdateText(this.Text);
            convertedSnip.IndexType = this.IndexType;


            // ToArray snapshots the list before iterating. Each sub-snip is converted to the same
            // target type and attached, which also gives it this snip's name.
            foreach (Snip subSnip in this.SubSnips.ToArray())
            {
                var convertedSubSnip = (Snip)subSnip.ConvertToType(type);
                convertedSnip.AttachSnip(convertedSubSnip);
            }

            return convertedSnip;
        }

        public virtual void UpdateText(string newValue)
        {
            this.Text = newValue;
        }

        /// <summary>
        /// A base snip takes its parent's colour, so a child without its own override matches the
        /// snip it is attached to; a snip with no parent is black.
        /// </summary>
        public virtual Color SnipColor()
        {
            return this.ParentSnip?.SnipColor() ?? Color.Black;
        }

        public virtual Color SnipBorderColor()
        {
            return this.SnipColor();
        }

        public virtual Color CellTextColor()
        {
            return this.ParentSnip?.CellTextColor() ?? Color.Black;
        }

        public virtual Color CellInteriorColor()
        {
            return this.ParentSnip?.CellInteriorColor() ?? Color.Black;
        }

        public virtual bool HasDynamicCellStyling()
        {
            return false;
        }

        /// <summary>
        /// Looks up only one level, which matches the one-level trees AttachSnip keeps.
        /// </summary>
        public Snip RootSnip()
        {
            return this.ParentSnip ?? this;
        }

        public bool IsRootSnip()
        {
            return this.RootSnip() == this;
        }

        /// <summary>
        /// Returns a new list with the root first, then its direct children in attach order;
        /// changing that list leaves SubSnips unchanged.
        /// </summary>
        public List<Snip> GetAllSnips()
        {
            var rootSnip = this.RootSnip();
            var results = rootSnip.SubSnips.ToList();
            results.Insert(0, rootSnip);
            return results;
        }

        /// <summary>
        /// Both rectangles are normalized before each axis is checked with
        /// NumberUtils.CoordsOverlap; they overlap only when both the X and the Y ranges pass.
        /// </summary>
        private bool Overlaps(double otherX1, double otherX2, double otherY1, double otherY2, double overlapFraction = -1)
        {
            var x1 = Math.Min(this.X1, this.X2);
            var x2 = Math.Max(this.X1, this.X2);
            var y1 = Math.Min(this.Y1, this.Y2);
            var y2 = Math.Max(this.Y1, this.Y2);

            var otherX1Calculated = Math.Min(otherX1, otherX2);
            var otherX2Calculated = Math.Max(otherX1, otherX2);
            var otherY1Calculated = Math.Min(otherY1, otherY2);
            var otherY2Calculated = Math.Max(otherY1, otherY2);

            // -1 is the sentinel for no fraction given and is replaced by a tolerance of 0.001.
            if (overlapFraction == -1)
            {
                return NumberUtils.CoordsOverlap(otherX1Calculated, otherX2Calculated, x1, x2, 0.001) &&
                       NumberUtils.CoordsOverlap(otherY1Calculated, otherY2Calculated, y1, y2, 0.001);
            }

            return NumberUtils.CoordsOverlap(otherX1Calculated, otherX2Calculated, x1, x2, overlapFraction) &&
                   NumberUtils.CoordsOverlap(otherY1Calculated, otherY2Calculated, y1, y2, overlapFraction);
        }

        /// <summary>
        /// Measures overlap as the square root of the intersection area, the side of a square of
        /// equal area: a 10 by 40 intersection gives sqrt(400) = 20. Disjoint rectangles intersect
        /// as an empty rectangle and give 0.
        /// </summary>
        private double OverlapAmount(double otherX1, double otherX2, double otherY1, double otherY2)
        {
            var x1 = Math.Min(this.X1, this.X2);
            var x2 = Math.Max(this.X1, this.X2);
            var y1 = Math.Min(this.Y1, this.Y2);
            var y2 = Math.Max(this.Y1, this.Y2);

            // Coordinates are truncated to int: X1 = 10.9 and X2 = 20.5 become x = 10 and width =
            // (int)9.6 = 9.
            Rectangle rectangle = new Rectangle((int)x1, (int)y1, (int)(x2 - x1), (int)(y2 - y1));

            var otherX1Calculated = Math.Min(otherX1, otherX2);
            var otherX2Calculated = Math.Max(otherX1, otherX2);
            var otherY1Calculated = Math.Min(otherY1, otherY2);
            var otherY2Calculated = Math.Max(otherY1, otherY2);
            Rectangle otherRectangle = new Rectangle((int)otherX1Calculated, (int)otherY1Calculated, (int)(otherX2Calculated - otherX1Calculated),
                (int)(otherY2Calculated - otherY1Calculated));

            var intersection = RectangleF.Intersect(rectangle, otherRectangle);
            return Math.Sqrt(intersection.Width * intersection.Height);
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a null other always gives false, and file and page
        /// must match unless coordinatesOnly is set.
        /// </summary>
        public bool OverlapsSnip(Snip other, double overlapFraction = 0.9, bool coordinatesOnly = false)
        {
            if (other == null
                || !coordinatesOnly
                && (this.FileName != other.FileName || this.PageNumber != other.PageNumber))
            {
                return false;
            }

            return this.Overlaps(other.X1, other.X2, other.Y1, other.Y2, overlapFraction);
        }

        public double OverlapsSnipAmount(Snip other, bool coordinatesOnly = false)
        {
            if (other == null
                || !coordinatesOnly
                && (this.FileName != other.FileName || this.PageNumber != other.PageNumber))
            {
                return 0;
            }

            return this.OverlapAmount(other.X1, other.X2, other.Y1, other.Y2);
        }
        
        /// <summary>
        /// The check is delegated to IndexedLocation.OverlapsSnip with this snip as the argument; a
        /// null location gives false.
        /// </summary>
        public bool OverlapsIndexedLocation(IndexedLocation other, double overlapFraction = 0.001f, bool coordinatesOnly = false)
        {
            return other != null && other.OverlapsSnip(this, overlapFraction, coordinatesOnly);
        }

        /// <summary>
        /// Matches the location's document file name and page before the overlap test, and uses the
        /// small default fraction of OverlapsIndexedLocation.
        /// </summary>
        public bool Contains(IndexedLocation indexedLocation)
        {
            return 
                indexedLocation.Document.FileName == this.FileName &&
                indexedLocation.PageNumber == this.PageNumber &&
                this.OverlapsIndexedLocation(indexedLocation);
        }
        
        public bool TargetsSamePage(Snip otherSnip)
        {
            return this.TargetsSameDocument(otherSnip)
                && otherSnip.PageNumber == this.PageNumber;
        }

        public bool TargetsSameDocument(Snip otherSnip)
        {
            return otherSnip != null && otherSnip.FileName == this.FileName;
        }

        /// <summary>
        /// Maps a rectangle in the rotated, top-left page view back to stored coordinates through
        /// the page's inverse rotation; the empty name makes the constructor generate one.
        /// </summary>
        public static Snip FromTopLeftRectangle(Type type, IDocument document, int pageNumber, RectangleF topLeftRectangle)
        {
            var (x1, y1, x2, y2) = document.GetPageRotation(pageNumber).InverseRotationFunction(topLeftRectangle).RectangleFToCoordinates();
            return SnipFactory(type, Guid.NewGuid(), document.Guid, document.FileName, string.Empty, pageNumber, x1, y1, x2, y2);
        }

        /// <summary>
        /// Matches the exact type only, so subclasses of a listed type are not handled, and any
        /// unlisted type returns null. CommentSnip and MarkupSnip get an extra empty string
        /// argument.
        /// </summary>
        public static Snip SnipFactory(Type type, Guid guid, Guid documentId, string fileName, string snipName, int pageNumber, float x1, float y1, float x2, float y2)
        {
            Snip snip = null;

            if (type == typeof(TextSnip)) 
            {
                snip = new TextSnip(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2);
            } 
            else if (type == typeof(SumSnip)) 
            {
                snip = new SumSnip(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2);
            } 
            else if (type == typeof(ValidationSnip)) 
            {
                snip = new ValidationSnip(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2);
            } 
            else if (type == typeof(ExceptionSnip)) 
            {
                snip = new ExceptionSnip(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2);
            } 
            else if (type == typeof(TableSnip)) 
            {
                snip = new TableSnip(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2);
            }
            else if (type == typeof(RedactionSnip)) 
            {
                snip = new RedactionSnip(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2);
            }
            else if (type == typeof(CommentSnip))
            {
                snip = new CommentSnip(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2, string.Empty);
            }
            else if (type == typeof(ReviewSnip))
            {
                snip = new ReviewSnip(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2);
            }
            else if (type == typeof(SearchSnip))
            {
                snip = new SearchSnip(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2);
            }
            else if (type == typeof(ReferenceSearchSnip))
            {
                snip = new ReferenceSearchSnip(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2);
            }
            else if (type == typeof(SelectionSnip))
            {
                snip = new SelectionSnip(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2);
            }
            else if (type == typeof(Snip))
            {
                snip = new Snip(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2);
            }
            else if (type == typeof(MarkupSnip))
            {
                snip = new MarkupSnip(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2, string.Empty);
            }
            else if (type == typeof(AnswerSnip)) 
            {
                snip = new AnswerSnip(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2);
            }

            return snip;
        }

        /// <summary>
        /// Moves both corners by the same delta, so the size is kept: dragging from (100, 200) to
        /// (110, 190) adds 10 to X1 and X2 and subtracts 10 from Y1 and Y2.
        /// </summary>
        public void DragCoordinate(PdfPoint startPoint, PdfPoint endPoint)
        {
            this.X1 = this.X1 + (float)(endPoint.X - startPoint.X);
            this.Y1 = this.Y1 + (float)(endPoint.Y - startPoint.Y);
            this.X2 = this.X2 + (float)(endPoint.X - startPoint.X);
            this.Y2 = this.Y2 + (float)(endPoint.Y - startPoint.Y);
        }

        /// <summary>
        /// Undoes the page rotation on the rectangle first, then creates the snip from the result
        /// with a new Guid and a generated name.
        /// </summary>
        public static Snip CreateSnipFromRectangle(Type type, RectangleF rectangle, Guid documentId, string fileName, int page, Func<RectangleF, RectangleF> inverseRotationFunction)
        {
            RectangleF rotatedRectangle = inverseRotationFunction(rectangle);
            return CreateSnipFromRectangle(type, rotatedRectangle, documentId, fileName, page);
        }

        public static Snip CreateSnipFromRectangle(Type type, RectangleF rectangle, Guid documentId, string fileName, int page)
        {
            var (x1, y1, x2, y2) = rectangle.RectangleFToCoordinates();
            return SnipFactory(type, Guid.NewGuid(), documentId, fileName, string.Empty, page, x1, y1, x2, y2);
        }
    }
}
