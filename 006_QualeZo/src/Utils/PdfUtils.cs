/*
 * Converts coordinates between page systems and turns many kinds of input files into PDF
 * documents. Parsed PDF words become indexable words and characters. Page-size helpers and three
 * rectangle-mapping factories translate rectangles for a page's rotation. WriteIntoPdf picks a
 * converter by file extension. For .msg and .eml it calls MakeMsgIntoPdf or MakeEMLIntoPdf, which
 * render the header and body to a temporary PDF, save the attachments beside it, convert each
 * attachment back through WriteIntoPdf or WriteExcelSheetsToPdfFiles, and append every resulting
 * page to the caller's processor. The only shared state is one lock object, held while a .msg body
 * is exported.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Pdf.Parser.Models;
using QualeZo.Indexes;
using QualeZo.Models;
using BitMiracle.Docotic.Pdf.HtmlToPdf;
using DevExpress.Pdf;
using DevExpress.Spreadsheet;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using MsgReader.Mime;
using MsgReader.Mime.Header;
using MsgReader.Outlook;

namespace QualeZo.Utils
{
	/// <summary>
	/// Static helpers with one static field, the export lock declared near the end; every other
	/// method works only on its arguments.
	/// </summary>
	public static class PdfUtils
	{
		/// <summary>
		/// The bitmap encoded as JPEG.
		/// </summary>
		public static byte[] ConvertBitmapToJpeg(this Bitmap bitmap)
		{
			// ToArray copies only the bytes written, not the stream's larger internal buffer, so
			// the returned array is exactly the encoded image.
			using var stream = new MemoryStream();
			bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
			return stream.ToArray();
		}

		/// <summary>
		/// Maps every parsed character's rectangle into the index rectangle type, splits
		/// multi-letter glyphs, and reverses character order for right-to-left text before building
		/// the word with the word's own rectangle and text.
		/// </summary>
		public static IndexableWord ConvertPdfWordToIndexableWord(Word word)
		{
			var characters = word.Characters.Select(c =>
				new IndexableCharacter(ConvertPdfOrientedRectangle(c.Rectangle), c.UnicodeData)).ToList<IPdfCharacter>();

			// Splitting happens before the reversal, so the pieces of a split glyph are reversed
			// together with all other characters.
			characters = FilterDoubleCharacters(characters);

			// flip order of the characters for right-to-left languages
			if (StringUtils.IsRightToLeft(word.Text))
			{
				characters.Reverse();
			}

			return new IndexableWord(characters, ConvertPdfOrientedRectangle(word.Rectangle), word.Text);
		}

		/// <summary>
		/// Copies position, size, angle and bounding rectangle field by field; no value is
		/// transformed.
		/// </summary>
		private static IOrientedRectangle ConvertPdfOrientedRectangle(IxdeLia.Pdf.Parser.Models.OrientedRectangle rectangle)
		{
			return new QualeZo.Indexes.OrientedRectangle(rectangle.Left, rectangle.Top, rectangle.Width,
				rectangle.Height, rectangle.Angle, rectangle.BoundingRectangle);
		}

		/// <summary>
		/// Keeps input order and expands each entry whose Unicode text has two or more chars into
		/// one entry per char. For example, a single "fi" glyph becomes "f" then "i".
		/// </summary>
		private static List<IPdfCharacter> FilterDoubleCharacters(IEnumerable<IPdfCharacter> characters)
		{
			// convert all double characters, e.g. 'fl' to 'f', 'l'
			List<IPdfCharacter> ret = new List<IPdfCharacter>();

			foreach (IPdfCharacter c in characters)
			{
				string pure = c.UnicodeData.ToString();

				// Entries with zero or one char are kept as the original object.
				if (pure.Length < 2)
				{
					ret.Add(c);
				}
				else
				{
					foreach (var ch in pure)
					{
						// Every piece reuses the whole glyph's rectangle, so a split "fl" yields
						// two characters with identical bounds.
						ret.Add(new IndexableCharacter(c.Rectangle, ch.ToString()));
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// For Rotate 90 or 270 the visible height is the crop box width. For example, a 612 x 792
		/// crop box rotated 90 reports a height of 612.
		/// </summary>
		public static double PageHeight(PdfPage page)
		{
			if (page.Rotate % 180 != 90)
			{
				return page.CropBox.Height;
			}
			else
			{
				return page.CropBox.Width;
			}
		}

		/// <summary>
		/// Mirror of PageHeight: for Rotate 90 or 270 the visible width is the crop box height, so
		/// the 612 x 792 box rotated 90 reports 792.
		/// </summary>
		public static double PageWidth(PdfPage page)
		{
			if (page.Rotate % 180 != 0)
			{
				return page.CropBox.Height;
			}
			else
			{
				return page.CropBox.Width;
			}
		}

		/// <summary>
		/// Finds the centre by walking half the diagonal from the Left/Top corner along the
		/// rectangle's angle minus the diagonal's own angle. Math.Cos and Math.Sin treat Angle as
		/// radians.
		/// </summary>
		public static PdfPoint GetCenterFromOrientedRectangle(PdfOrientedRectangle r)
		{
			double radius = Math.Sqrt((r.Width / 2) * (r.Width / 2) + (r.Height / 2) * (r.Height / 2));
			// Example: width 6 and height 8 give radius 5 and Acos(3/5) ≈ 0.927. At Angle 0 the
			// centre is (Left + 3, Top − 4). When width and height are both 0, radius is 0, the
			// division yields NaN, and the point is NaN.
			double angle = r.Angle - Math.Acos((r.Width / 2) / radius);

			return new PdfPoint(r.Left + radius * Math.Cos(angle), r.Top + radius * Math.Sin(angle));
		}

		/// <summary>
		/// Generates a function that retrieves the appropriate Rectangle values for rotation cropboxHeight and
		/// cropBoxWidth.
		/// It converts the rectangle found using to top left coordinates.
		/// </summary>
		/// <param name="rotation">The rotation to </param>
		/// <param name="cropboxHeight"></param>
		/// <param name="cropBoxWidth"></param>
		/// <returns></returns>
		public static Func<RectangleF, RectangleF> GenerateTopLeftRectRetrievalFunc(int rotation, double cropboxHeight, double cropBoxWidth)
		{
			// The lambda captures rotation and both crop box sizes. The totals are recomputed on
			// every call, so one returned function can be applied to many rectangles of the same
			// page.
			return input =>
			{
				// For 90 and 270, totalWidth takes the crop box height and totalHeight the crop
				// box width, matching the swapped page sides.
				var totalWidth = rotation % 180 == 0 ? cropBoxWidth : cropboxHeight;
				var totalHeight = rotation % 180 == 90 ? cropBoxWidth : cropboxHeight;

				var width = input.Width;
				var height = input.Height;

				switch (rotation % 360)
				{
					// Only Y is flipped between top-based and bottom-based origins. With a 600 x
					// 800 crop box, input (50, 100, 200, 30) becomes (50, 800 − 100 − 30 = 670,
					// 200, 30).
					case 0:
						return new RectangleF(Convert.ToSingle(input.Left),
							Convert.ToSingle(
								totalHeight -
								input.Top -
								input.Height
							), Convert.ToSingle(width), Convert.ToSingle(height));

					// Swaps X with Y and width with height without using the page totals. For
					// example, (50, 100, 200, 30) becomes (100, 50, 30, 200).
					case 90:
						return new RectangleF(Convert.ToSingle(input.Top),
							Convert.ToSingle(
								Convert.ToSingle(input.Left)
							),
							Convert.ToSingle(height), Convert.ToSingle(width));
					// Only X is mirrored against totalWidth, and Y is kept. With a 600-wide page,
					// (50, 100, 200, 30) becomes (350, 100, 200, 30).
					case 180:
						return new RectangleF(
							Convert.ToSingle(
								totalWidth -
								input.Left -
								width
							),
							Convert.ToSingle(input.Top),
							Convert.ToSingle(width), Convert.ToSingle(height));

					// Both axes are swapped and mirrored. At 270, totalWidth is the crop box
					// height and totalHeight is the crop box width.
					case 270:
						return new RectangleF(
							Convert.ToSingle(
								totalWidth -
								input.Top -
								height
							),
							Convert.ToSingle(
								totalHeight -
								input.Left -
								width
							), height, width);

					// Negative rotations keep their sign under %, so −90 reaches this branch and
					// throws, as does any value that is not a multiple of 90.
					default:
						throw new InvalidOperationException("Unsupported rotation: " + rotation);
				}
			};
		}

		/// <summary>
		/// Generates a function that retrieves the appropriate Rectangle values for rotation cropboxHeight and
		/// cropBoxWidth.
		/// It converts the rectangle to be used with Azure Document Intelligence API
		/// </summary>
		/// <param name="rotation">The rotation to </param>
		/// <param name="cropboxHeight"></param>
		/// <param name="cropBoxWidth"></param>
		/// <returns></returns>
		public static Func<RectangleF, RectangleF> GenerateInverseRectRetrievalFunc(int rotation, double cropboxHeight, double cropBoxWidth)
		{
			// Same mapping shape as GenerateTopLeftRectRetrievalFunc for 0, 90 and 180; only the
			// 270 branch differs.
			return input =>
			{
				var totalWidth = rotation % 180 == 0 ? cropBoxWidth : cropboxHeight;
				var totalHeight = rotation % 180 == 90 ? cropBoxWidth : cropboxHeight;

				var width = input.Width;
				var height = input.Height;

				switch (rotation % 360)
				{
					case 0:
						return new RectangleF(Convert.ToSingle(input.Left),
							Convert.ToSingle(
								totalHeight -
								input.Top -
								input.Height
							), Convert.ToSingle(width), Convert.ToSingle(height));

					case 90:
						return new RectangleF(Convert.ToSingle(input.Top), Convert.ToSingle(input.Left), Convert.ToSingle(height), Convert.ToSingle(width));

					case 180:
						return new RectangleF(
							Convert.ToSingle(
								totalWidth -
								input.Left -
								width
							),
							Convert.ToSingle(input.Top),
							Convert.ToSingle(width), Convert.ToSingle(height));

					// Compared with the top-left variant, the totals are exchanged. X is mirrored
					// against totalHeight and Y against totalWidth.
					case 270:
						return new RectangleF(
							Convert.ToSingle(
								totalHeight -
								input.Top -
								height
							),
							Convert.ToSingle(
								totalWidth -
								input.Left -
								width
							), height, width);

					default:
						throw new InvalidOperationException("Unsupported rotation: " + rotation);
				}
			};
		}
		/// <summary>
		/// Generates a function that retrieves the appropriate Rectangle values for rotation cropboxHeight and
		/// cropBoxWidth.
		/// It converts the rectangle found using to to be used with BitMiracle to rotate the image.
		/// </summary>
		/// <param name="rotation">The rotation to </param>
		/// <param name="cropboxHeight"></param>
		/// <param name="cropBoxWidth"></param>
		/// <returns></returns>
		public static Func<RectangleF, RectangleF> GenerateTopLeftToBitMiracleRotationFunc(int rotation, double cropboxHeight, double cropBoxWidth)
		{
			// Unlike the two factories above, this one uses Right and Bottom instead of
			// subtracting the width or height explicitly, and leaves Y untouched at 0 degrees.
			return input =>
			{
				var totalWidth = rotation % 180 == 0 ? cropBoxWidth : cropboxHeight;
				var totalHeight = rotation % 180 == 90 ? cropBoxWidth : cropboxHeight;

				var width = input.Width;
				var height = input.Height;

				switch (rotation % 360)
				{
					case 0:
						// An unrotated page needs no change, so the same rectangle is returned.
						return input;

					case 90:
						// With an 800-high crop box, totalWidth is 800. Input (50, 100, 200, 30)
						// has Right 250, so it becomes (100, 550, 30, 200).
						return new RectangleF(
							Convert.ToSingle(input.Top),
							Convert.ToSingle(
								totalWidth -
								input.Right
							),
							height, width);

					// Both axes are mirrored while the size is kept. On a 600 x 800 box, (50, 100,
					// 200, 30) becomes (350, 670, 200, 30).
					case 180:
						return new RectangleF(
							Convert.ToSingle(
								totalWidth -
								input.Right
							),
							Convert.ToSingle(
								totalHeight -
								input.Bottom
							),
							width, height);

					// X is mirrored from Bottom against totalHeight, Y takes the old Left, and the
					// sides are swapped.
					case 270:
						return new RectangleF(
							Convert.ToSingle(
								totalHeight -
								input.Bottom
							),
							Convert.ToSingle(input.Left),
							height, width);

					default:
						throw new InvalidOperationException("Unsupported rotation: " + rotation);
				}
			};
		}

		/// <summary>
		/// Converts a list of points to a top left and bottom right coordinate.
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		public static (float startX, float startY, float endX, float endY) ConvertPointsToCoordinates(IEnumerable<PointF> points)
		{
			// Builds the axis-aligned bounding box, whatever the point order. An empty sequence
			// makes Min throw InvalidOperationException. The sequence is enumerated four times.
			float startX = points.Min(p => p.X);
			float startY = points.Min(p => p.Y);
			float endX = points.Max(p => p.X);
			float endY = points.Max(p => p.Y);

			return (startX, startY, endX, endY);
		}

		/// <summary>
		/// Rounds the given angle to the nearest multiple of 90 degrees.
		/// Returns an integer value.
		/// </summary>
		/// <param name="angle"></param>
		/// <returns></returns>
		public static int RoundToNearest90Degrees(double angle)
		{
			// Math.Round defaults to rounding halves to even. So 45 gives 0, 135 gives 180, and
			// 359 gives 360, which % 360 turns into 0. Negative input stays negative: −90 returns
			// −90.
			return ((int)(Math.Round(angle / 90) * 90) % 360);
		}

		/// <summary>
		/// This function takes the filepath to an excelfile and writes all the sheets to pdf files.
		/// </summary>
		/// <param name="filePath"></param>
		/// <param name="fileName">If this function is provided with a file name, the filePath will be truncated to use only the path and the filename will be used.</param>
		/// <returns></returns>
		public static List<string> WriteExcelSheetsToPdfFiles(string filePath, string? fileName = null)
		{
			// Writes one PDF per visible worksheet that has at least one cell with non-blank
			// display text. It returns the created paths in sheet order, or an empty list when no
			// sheet qualifies.
			List<string> filePaths = new List<string>();
			// Load the document

			using (Workbook workbook = new Workbook())
			{
				workbook.LoadDocument(filePath);
				// Access the good sheets
				for (int i = 0; i < workbook.Worksheets.Count; i++)
				{
					Worksheet ws = workbook.Worksheets[i];
					// Hidden sheets and sheets whose cells are all empty or whitespace are
					// skipped, so no file is created for them.
					if (ws.GetExistingCells().ToList().Any(cell => !string.IsNullOrWhiteSpace(cell.DisplayText)) && ws.Visible)
					{
						// For book.xlsx with sheet "Sales", this gives "book.xlsx - Sales.pdf"
						// beside the source. With fileName "report", it gives "report - Sales.pdf"
						// in the source's directory.
						string xlsFileName = filePath + " - " + RemoveInvalidChars(ws.Name) + ".pdf";
						if (fileName != null)
						{
							xlsFileName = Path.Combine(Path.GetDirectoryName(filePath), fileName) + " - " + RemoveInvalidChars(ws.Name) + ".pdf";
						}
						// FileMode.Create overwrites an existing file of that name. The stream is
						// disposed at the end of each loop iteration, after the export.
						using var pdfStream = new FileStream(xlsFileName, FileMode.Create);

						ws.ActiveView.Orientation = PageOrientation.Landscape;
						ws.ActiveView.PaperKind = System.Drawing.Printing.PaperKind.A4;
						ws.ActiveView.ShowHeadings = true;
						//Set margins
						ws.ActiveView.Margins.Top = 0;
						ws.ActiveView.Margins.Left = 0;
						ws.ActiveView.Margins.Bottom = 0;
						ws.ActiveView.Margins.Right = 0;
						WorksheetPrintOptions pageSetup = ws.PrintOptions;
						pageSetup.PrintGridlines = true;
						pageSetup.FitToPage = true;
						// A FitToHeight of 0 leaves the page count unbounded, so each sheet is
						// scaled to one page wide and as many pages tall as needed.
						pageSetup.FitToWidth = 1;
						pageSetup.FitToHeight = 0;
						pageSetup.ErrorsPrintMode = ErrorsPrintMode.Dash;

						PdfExportOptions options = new PdfExportOptions();
						options.DocumentOptions.Producer = "IxdeLia | XLSX";


						// eventhandler to only print the good sheets
						BeforePrintSheetEventHandler handler = (object sender, BeforePrintSheetEventArgs e) => {
							try
							{
								// Exporting the workbook would otherwise print every sheet;
								// cancelling all sheets except the current one limits this file to
								// a single sheet. Exceptions are only logged.
								if (e.Name != ws.Name)
								{
									e.Cancel = true;
								}
							}
							catch (Exception ex)
							{
								CoreGlobals.Logger?.Error(nameof(WriteExcelSheetsToPdfFiles), ex);
							}
						};

						// The handler captures the current ws. It must be detached after the
						// export; otherwise handlers from earlier iterations would stay attached
						// and cancel the later sheets.
						workbook.BeforePrintSheet += handler;
						workbook.ExportToPdf(pdfStream, options);
						workbook.BeforePrintSheet -= handler;
						filePaths.Add(xlsFileName);
					}
				}
			}

			return filePaths;
		}


		/// <summary>
		/// Returns false, without creating any file, for a forbidden extension. Otherwise it
		/// converts the input by extension into outputFilePath and returns true.
		/// </summary>
		public static bool WriteIntoPdf(string filePath, string? outputFilePath = null)
		{
			// The extension is lower-cased and its dot is removed. A path without an extension
			// makes GetExtension return an empty string, and Substring(1) then throws
			// ArgumentOutOfRangeException.
			string extention = Path.GetExtension(filePath).ToLower().Substring(1);

			// The check runs before the FileStream is opened, so a rejected file leaves no empty
			// output behind.
			if (CoreConstants.ForbiddenImportExtensions.Contains(extention))
			{
				return false;
			}

			// "a.docx" with no output path becomes "a.docx.pdf", and "out" becomes "out.pdf".
			// EndsWith is case-sensitive, so "out.PDF" becomes "out.PDF.pdf".
			if (string.IsNullOrEmpty(outputFilePath) || !outputFilePath.EndsWith(".pdf"))
			{
				outputFilePath = (string.IsNullOrEmpty(outputFilePath) ? filePath : outputFilePath) + ".pdf";
			}

			using Stream filestream = new FileStream(outputFilePath, FileMode.Create);
			// Any extension not listed falls to the default branch, which reads the file as plain
			// text.
			switch (extention)
			{
				case "docx":
				case "doc":
				case "rtf":
				case "odt":
					{

						// Word-processing formats are loaded by the rich edit server, which
						// detects the format itself, and exported uncompressed at the highest JPEG
						// quality.
						using (RichEditDocumentServer ds = new RichEditDocumentServer())
						{
							ds.LoadDocument(filePath);

							var options = new PdfExportOptions
							{
								Compressed = false,
								ImageQuality = PdfJpegImageQuality.Highest
							};
							options.DocumentOptions.Producer = "IxdeLia";

							ds.ExportToPdf(filestream, options);
						}
						break;
					}
				case "tiff":
				case "tif":
					{

						using (DocumentProcessor tifToPdfProcessor = new DocumentProcessor())
						{
							// An empty document must exist before pages are added and before
							// Document.Producer is set.
							tifToPdfProcessor.CreateEmptyDocument();

							tifToPdfProcessor.MakeTiffIntoPdf(filePath);

							tifToPdfProcessor.Document.Producer = "IxdeLia";

							tifToPdfProcessor.SaveDocument(filestream, true);

						}
						break;
					}
				case "jpeg":
				case "jfif":
				case "jpg":
				case "jpe":
				case "png":
				case "bmp":
					{

						using (DocumentProcessor imageToPdfProcessor = new DocumentProcessor())
						{
							imageToPdfProcessor.CreateEmptyDocument();

							imageToPdfProcessor.MakeImageIntoPdf(filePath);

							imageToPdfProcessor.Document.Producer = "IxdeLia";

							imageToPdfProcessor.SaveDocument(filestream, true);

						}
						break;
					}
				case "eml":
					{
						using (DocumentProcessor messageToPdfProcessor = new DocumentProcessor())
						{
							messageToPdfProcessor.CreateEmptyDocument();

							// Message files are expanded into body pages followed by attachment
							// pages, which may call back into this method for each attachment.
							PdfUtils.MakeEMLIntoPdf(messageToPdfProcessor, filePath);

							messageToPdfProcessor.Document.Producer = "IxdeLia";

							messageToPdfProcessor.SaveDocument(filestream, true);

						}
						break;
					}
				case "msg":
					{
						using (DocumentProcessor messageToPdfProcessor = new DocumentProcessor())
						{
							messageToPdfProcessor.CreateEmptyDocument();

							PdfUtils.MakeMsgIntoPdf(messageToPdfProcessor, filePath);

							messageToPdfProcessor.Document.Producer = "IxdeLia";

							messageToPdfProcessor.SaveDocument(filestream, true);

						}
						break;
					}
				case "html":
				case "php":
				case "htm":
				case "xhtml":
					{

						//Make new pdf for HTML file

						Task.Run(async () =>
						{
							// The async converter is run on a pool thread and blocked on with
							// Wait. Errors are caught and logged inside the task, so Wait does not
							// throw for them, and the method still returns true with whatever was
							// written.
							try
							{
								using HtmlConverter htmlCon =
									await HtmlConverter.CreateAsync();

								using global::BitMiracle.Docotic.Pdf.PdfDocument pdf = await htmlCon.CreatePdfAsync(filePath);
								pdf.Save(filestream);
							}
							catch (Exception e)
							{
								CoreGlobals.Logger?.Error("WriteIntoPdf => Task.Run", e);
							}
						}).Wait();
						break;
					}
				// The input is read as plain text, so any unrecognised file is rendered as its raw
				// characters.
				default:
					{
						using (RichEditDocumentServer ds = new RichEditDocumentServer())
						{
							ds.LoadDocument(filePath, DevExpress.XtraRichEdit.DocumentFormat.PlainText);
							// The unit is set before the margins so that the value 10 means 10
							// millimetres on every side of the first section.
							ds.Document.Unit = DevExpress.Office.DocumentUnit.Millimeter;
							ds.Document.Sections[0].Margins.Left = 10;
							ds.Document.Sections[0].Margins.Right = 10;
							ds.Document.Sections[0].Margins.Top = 10;
							ds.Document.Sections[0].Margins.Bottom = 10;
							var options = new PdfExportOptions
							{
								Compressed = false
							};
							options.DocumentOptions.Producer = "IxdeLia";

							ds.ExportToPdf(filestream, options);
						}
						break;
					}
			}
			return true;
		}

		/// <summary>
		/// Same extension dispatch as the path overload, but writes into the caller's stream and
		/// needs no output naming. The caller keeps ownership of the stream.
		/// </summary>
		public static bool WriteIntoPdf(string filePath, MemoryStream outputStream)
		{
			string extention = Path.GetExtension(filePath).ToLower().Substring(1);

			// Rejected extensions return false before anything is written to the stream.
			if (CoreConstants.ForbiddenImportExtensions.Contains(extention))
			{
				return false;
			}
			// Branches mirror the file overload one for one, including the plain-text default and
			// the logged-only HTML errors.
			switch (extention)
			{
				case "docx":
				case "doc":
				case "rtf":
				case "odt":
					{

						using (RichEditDocumentServer ds = new RichEditDocumentServer())
						{
							ds.LoadDocument(filePath);

							var options = new PdfExportOptions
							{
								Compressed = false,
								ImageQuality = PdfJpegImageQuality.Highest
							};
							options.DocumentOptions.Producer = "IxdeLia";

							ds.ExportToPdf(outputStream, options);
						}
						break;
					}
				case "tiff":
				case "tif":
					{

						using (DocumentProcessor tifToPdfProcessor = new DocumentProcessor())
						{
							tifToPdfProcessor.CreateEmptyDocument();

							tifToPdfProcessor.MakeTiffIntoPdf(filePath);

							tifToPdfProcessor.Document.Producer = "IxdeLia";

							tifToPdfProcessor.SaveDocument(outputStream, true);

						}
						break;
					}
				case "jpeg":
				case "jfif":
				case "jpg":
				case "jpe":
				case "png":
				case "bmp":
					{

						using (DocumentProcessor imageToPdfProcessor = new DocumentProcessor())
						{
							imageToPdfProcessor.CreateEmptyDocument();

							imageToPdfProcessor.MakeImageIntoPdf(filePath);

							imageToPdfProcessor.Document.Producer = "IxdeLia";

							imageToPdfProcessor.SaveDocument(outputStream, true);

						}
						break;
					}
				case "eml":
					{
						using (DocumentProcessor messageToPdfProcessor = new DocumentProcessor())
						{
							messageToPdfProcessor.CreateEmptyDocument();

							PdfUtils.MakeEMLIntoPdf(messageToPdfProcessor, filePath);

							messageToPdfProcessor.Document.Producer = "IxdeLia";

							messageToPdfProcessor.SaveDocument(outputStream, true);

						}
						break;
					}
				case "msg":
					{
						using (DocumentProcessor messageToPdfProcessor = new DocumentProcessor())
						{
							messageToPdfProcessor.CreateEmptyDocument();

							PdfUtils.MakeMsgIntoPdf(messageToPdfProcessor, filePath);

							messageToPdfProcessor.Document.Producer = "IxdeLia";

							messageToPdfProcessor.SaveDocument(outputStream, true);

						}
						break;
					}
				case "html":
				case "php":
				case "htm":
				case "xhtml":
					{

						//Make new pdf for HTML file

						Task.Run(async () =>
						{
							try
							{
								using HtmlConverter htmlCon =
									await HtmlConverter.CreateAsync();

								using global::BitMiracle.Docotic.Pdf.PdfDocument pdf = await htmlCon.CreatePdfAsync(filePath);
								pdf.Save(outputStream);
							}
							catch (Exception e)
							{
								CoreGlobals.Logger?.Error("WriteIntoPdf => Task.Run", e);
							}
						}).Wait();
						break;
					}
				default:
					{
						using (RichEditDocumentServer ds = new RichEditDocumentServer())
						{
							ds.LoadDocument(filePath, DevExpress.XtraRichEdit.DocumentFormat.PlainText);
							ds.Document.Unit = DevExpress.Office.DocumentUnit.Millimeter;
							ds.Document.Sections[0].Margins.Left = 10;
							ds.Document.Sections[0].Margins.Right = 10;
							ds.Document.Sections[0].Margins.Top = 10;
							ds.Document.Sections[0].Margins.Bottom = 10;
							var options = new PdfExportOptions
							{
								Compressed = false
							};
							options.DocumentOptions.Producer = "IxdeLia";

							ds.ExportToPdf(outputStream, options);
						}
						break;
					}
			}
			return true;
		}

		/// <summary>
		/// Appends the message's rendered header and body pages, then the pages of each convertible
		/// attachment, to processor's document. All intermediate files live in a fresh temporary
		/// directory that is deleted at the end.
		/// </summary>
		public static void MakeMsgIntoPdf(DocumentProcessor processor, string filePath)
		{
			// A random directory name keeps concurrent or nested conversions, such as a message
			// attached to a message, from sharing files.
			string tempFileDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(tempFileDir);

			List<string> tempAttachmentFiles = new List<string>();

			using (global::MsgReader.Outlook.Storage.Message msg = new global::MsgReader.Outlook.Storage.Message(filePath, FileAccess.Read))
			{
				string header = CreateMSGEmailHeader(msg);

				// HTML body is preferred. Plain text is used only when there is no HTML body, and
				// with neither, only the header table is rendered.
				if (msg.BodyHtml != null)
				{
					header += msg.BodyHtml.ToString();
				}
				else if (msg.BodyText != null)
				{
					header += msg.BodyText.ToString();
				}

				// The static lock serialises this export across threads; the .eml path renders
				// without taking it.
				lock (redsExportToPdfLock)
				{
					using (RichEditDocumentServer emailServer = new RichEditDocumentServer())
					{
						emailServer.HtmlText = header;

						PdfExportOptions options = new PdfExportOptions()
						{
							Compressed = false,
							ImageQuality = PdfJpegImageQuality.Highest
						};
						options.DocumentOptions.Producer = "IxdeLia";

						// The body is exported to a fixed file name, which is loaded back below as
						// the first pages of the result.
						emailServer.ExportToPdf(tempFileDir + "/email.pdf", options);
					}
				}
				foreach (var part in msg.Attachments)
				{
					// Only entries of the file-attachment type are written; entries of any other
					// type are skipped.
					if (part is global::MsgReader.Outlook.Storage.Attachment)
					{
						global::MsgReader.Outlook.Storage.Attachment attachment = (global::MsgReader.Outlook.Storage.Attachment)part;

						// A null path means the name sanitised to nothing usable, so that
						// attachment is dropped.
						string? attctmntPath = GetAttachmentPath(tempFileDir, attachment.FileName);
						if (attctmntPath == null)
						{
							continue;
						}

						// An IOException while writing skips just that attachment; it is not added
						// to the list, so it is never converted.
						try
						{
							File.WriteAllBytes(attctmntPath, attachment.Data);
							tempAttachmentFiles.Add(attctmntPath);
						}
						catch (System.IO.IOException)
						{
						}
					}
				}
			}

			// Body pages are appended first, so they always precede any attachment pages.
			using (DocumentProcessor emailProcessor = new DocumentProcessor())
			{
				emailProcessor.LoadDocument(tempFileDir + "/email.pdf");

				foreach (PdfPage page in emailProcessor.Document.Pages)
				{
					processor.Document.Pages.Add(page);
				}

				emailProcessor.CloseDocument();
			}

			// Attachments are processed in the order they were saved, each becoming zero or more
			// PDFs whose pages are appended in turn.
			foreach (string attachmentPath in tempAttachmentFiles)
			{
				List<string> attachmentFilePaths = new List<string>();
				// Workbooks become one PDF per non-empty visible sheet, written beside the
				// attachment inside the temporary directory.
				if (ExtensionIsExcelFile(Path.GetExtension(attachmentPath).ToLower()))
				{
					attachmentFilePaths = PdfUtils.WriteExcelSheetsToPdfFiles(attachmentPath);
				}
				else
				{
					// Non-PDF attachments go through WriteIntoPdf. A false result, for a forbidden
					// extension, drops the attachment.
					if (!attachmentPath.ToLower().EndsWith("pdf"))
					{
						// only continue if we can convert the attachment to PDF
						if (!PdfUtils.WriteIntoPdf(attachmentPath))
						{
							continue;
						}

						// This path matches the one WriteIntoPdf derives when no output path is
						// given: the input path plus ".pdf".
						attachmentFilePaths.Add(attachmentPath + ".pdf");
					}
					else
					{
						attachmentFilePaths.Add(attachmentPath);
					}
				}

				// Each converted file is opened separately, and its pages are copied into the
				// caller's document before the source is closed.
				foreach (string attachmentFilePath in attachmentFilePaths)
				{
					using (DocumentProcessor emailAttachmentProcessor = new DocumentProcessor())
					{
						emailAttachmentProcessor.LoadDocument(attachmentFilePath);

						foreach (PdfPage page in emailAttachmentProcessor.Document.Pages)
						{
							processor.Document.Pages.Add(page);
						}

						emailAttachmentProcessor.CloseDocument();
					}
				}
			}
			// The recursive delete removes the body PDF, saved attachments and converted files
			// alike. It is reached only when every step above completes.
			Directory.Delete(tempFileDir, true);
		}

		/// <summary>
		/// Same flow as MakeMsgIntoPdf for MIME .eml files: header and body to a temporary PDF,
		/// saved attachments converted, and all pages appended in that order.
		/// </summary>
		public static void MakeEMLIntoPdf(DocumentProcessor processor, string filePath)
		{
			string tempFileDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(tempFileDir);

			List<string> tempAttachmentFiles = new List<string>();

			// The whole message is parsed up front; the body and attachments are read from this
			// object.
			Message eml = Message.Load(new FileInfo(filePath));

			using (RichEditDocumentServer emailServer = new RichEditDocumentServer())
			{
				string bodyText = "";
				if (eml.HtmlBody != null)
				{
					// Body bytes are decoded as UTF-8 and assigned as HTML text, with the header
					// table placed before them.
					bodyText = Encoding.UTF8.GetString(eml.HtmlBody.Body);
				}
				else if (eml.TextBody != null)
				{
					bodyText += Encoding.UTF8.GetString(eml.TextBody.Body);
				}

				emailServer.HtmlText = CreateEMLEmailHeader(eml) + bodyText;

				PdfExportOptions options = new PdfExportOptions()
				{
					Compressed = false,
					ImageQuality = PdfJpegImageQuality.Highest
				};
				options.DocumentOptions.Producer = "IxdeLia";

				emailServer.ExportToPdf(tempFileDir + "/email.pdf", options);
			}

			foreach (var part in eml.Attachments)
			{
				// Parts must be marked as attachments and have a content-disposition size greater
				// than −1 before they are saved.
				if (part.IsAttachment && part.ContentDisposition.Size > -1)
				{
					string? attctmntPath = GetAttachmentPath(tempFileDir, part.FileName);
					if (attctmntPath == null)
					{
						continue;
					}

					try
					{
						File.WriteAllBytes(attctmntPath, part.Body);
						tempAttachmentFiles.Add(attctmntPath);
					}
					catch (System.IO.IOException)
					{
					}
				}
			}

			// The body pages are appended before any attachment pages, as in the .msg path.
			using (DocumentProcessor emailProcessor = new DocumentProcessor())
			{
				emailProcessor.LoadDocument(tempFileDir + "/email.pdf");

				foreach (PdfPage page in emailProcessor.Document.Pages)
				{
					processor.Document.Pages.Add(page);
				}

				emailProcessor.CloseDocument();
			}

			// Conversion and appending follow the .msg path exactly: sheets per workbook,
			// WriteIntoPdf for other types, PDFs used as they are.
			foreach (string attachmentPath in tempAttachmentFiles)
			{
				List<string> attachmentFilePaths = new List<string>();
				if (ExtensionIsExcelFile(Path.GetExtension(attachmentPath).ToLower()))
				{
					attachmentFilePaths = PdfUtils.WriteExcelSheetsToPdfFiles(attachmentPath);
				}
				else
				{
					if (!attachmentPath.ToLower().EndsWith("pdf"))
					{
						// only continue if we can convert the attachment to PDF
						if (!PdfUtils.WriteIntoPdf(attachmentPath))
						{
							continue;
						}

						attachmentFilePaths.Add(attachmentPath + ".pdf");
					}
					else
					{
						attachmentFilePaths.Add(attachmentPath);
					}
				}

				foreach (string attachmentFilePath in attachmentFilePaths)
				{
					using (DocumentProcessor emailAttachmentProcessor = new DocumentProcessor())
					{
						emailAttachmentProcessor.LoadDocument(attachmentFilePath);

						foreach (PdfPage page in emailAttachmentProcessor.Document.Pages)
						{
							processor.Document.Pages.Add(page);
						}

						emailAttachmentProcessor.CloseDocument();
					}
				}
			}
			// Cleanup is reached only if no step above throws.
			Directory.Delete(tempFileDir, true);
		}

		/// <summary>
		/// Builds an HTML table with From, To, CC, Subject, Sent and Attachments rows; the
		/// multi-item rows are omitted when empty.
		/// </summary>
		private static string CreateMSGEmailHeader(global::MsgReader.Outlook.Storage.Message msg)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("<table>");
			// Angle brackets are written as character references so the address shows as text
			// instead of being parsed as an HTML tag.
			sb.Append($"<tr><td style=\"font-weight: bold;\">From:</td><td>{msg.Sender.DisplayName} &#60;{msg.Sender.Email}&#62;</td></tr>");
			AddMultiItemLineToEmailHeader(sb, "To", msg.Recipients.Where(recepient => recepient.Type == RecipientType.To).Select(recepient => $"{recepient.DisplayName} &#60;{recepient.Email}&#62;"));
			AddMultiItemLineToEmailHeader(sb, "CC", msg.Recipients.Where(recepient => recepient.Type == RecipientType.Cc).Select(recepient => $"{recepient.DisplayName} &#60;{recepient.Email}&#62;"));
			sb.Append($"<tr><td style=\"font-weight: bold;\">Subject:</td><td>{msg.Subject}</td></tr>");
			if (msg.SentOn.HasValue)
			{
				// The "U" format with the invariant culture gives the same English universal full
				// date-time text on every machine.
				sb.Append($"<tr><td style=\"font-weight: bold;\">Sent:</td><td>{msg.SentOn.Value.DateTime.ToString("U", System.Globalization.CultureInfo.InvariantCulture)}</td></tr>");
			}
			// Attachment names come only from file-attachment entries, the same type that
			// MakeMsgIntoPdf saves.
			AddMultiItemLineToEmailHeader(sb, "Attachments", ((List<object>)msg.Attachments).Where(a => a is global::MsgReader.Outlook.Storage.Attachment).Cast<global::MsgReader.Outlook.Storage.Attachment>().Select(attachment => attachment.FileName));
			sb.Append("</table>");
			sb.Append("<br />");
			return sb.ToString();
		}

		/// <summary>
		/// Builds the same kind of table from MIME headers, adding each row only when its header
		/// value is present.
		/// </summary>
		private static string CreateEMLEmailHeader(Message eml)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("<table>");
			// When Headers is null, the table can hold only the Attachments row.
			if (eml.Headers != null)
			{
				if (eml.Headers.From != null)
				{
					sb.Append($"<tr><td style=\"font-weight: bold;\">From:</td><td>{eml.Headers.From.DisplayName} &#60;{eml.Headers.From.MailAddress}&#62;</td></tr>");
				}
				// Only the entries of Headers.To are listed in this row.
				AddMultiItemLineToEmailHeader(sb, "To and CC", eml.Headers.To.Select(recepient => $"{recepient.DisplayName} &#60;{recepient.MailAddress}&#62;"));
				if (!string.IsNullOrEmpty(eml.Headers.Subject))
				{
					sb.Append($"<tr><td style=\"font-weight: bold;\">Subject:</td><td>{eml.Headers.Subject}</td></tr>");
				}
				if (!string.IsNullOrEmpty(eml.Headers.Date))
				{
					sb.Append($"<tr><td style=\"font-weight: bold;\">Sent:</td><td>{eml.Headers.Date}</td></tr>");
				}
			}
			// Null attachment entries are filtered out before their names are read.
			if (eml.Attachments != null)
			{
				AddMultiItemLineToEmailHeader(sb, "Attachments", eml.Attachments.Where(a => a != null).Select(attachment => attachment.FileName));
			}
			sb.Append("</table>");
			sb.Append("<br />");
			return sb.ToString();
		}

		/// <summary>
		/// Appends one row whose cell joins the items with "; ". For example, "a" and "b" give "a;
		/// b". Nothing is appended for an empty sequence.
		/// </summary>
		private static void AddMultiItemLineToEmailHeader(StringBuilder sb, string name, IEnumerable<string> items)
		{
			// The items are enumerated twice, once by Any and once by foreach, so a lazy LINQ
			// query is evaluated twice.
			if (items.Any())
			{
				sb.Append("<tr><td style=\"font-weight: bold;\">" + name + ":</td><td>");

				bool first = true;

				foreach (string item in items)
				{
					if (first)
					{
						first = false;
					}
					else
					{
						sb.Append("; ");
					}

					sb.Append(item);
				}

				sb.Append("</td></tr>");
			}
		}

		/// <summary>
		/// Returns a path inside directory for the attachment name, or null when no usable file
		/// name remains.
		/// </summary>
		private static string? GetAttachmentPath(string directory, string? fileName)
		{
			string name = RemoveInvalidChars(Path.GetFileName(fileName ?? string.Empty) ?? string.Empty);
			// Path.GetFileName drops directory parts, so "..\..\x.txt" becomes "x.txt". Names that
			// end up empty, ".", or ".." are rejected so the path stays a file inside directory.
			if (string.IsNullOrEmpty(name) || name == "." || name == "..")
			{
				return null;
			}

			// A forward slash is used as the separator, matching the "/email.pdf" paths built
			// elsewhere.
			return directory + "/" + name;
		}

		/// <summary>
		/// Expects a lower-cased extension with its dot, as both callers pass. The comparison is
		/// case-sensitive, so ".XLSX" returns false.
		/// </summary>
		public static bool ExtensionIsExcelFile(string extension)
		{
			string[] excelExtensions = new string[] { ".xls", ".xlsx", ".xlsm", ".xlsb" };

			return excelExtensions.Contains(extension);
		}

		/// <summary>
		/// Shared by all threads; held only around the .msg body export in MakeMsgIntoPdf.
		/// </summary>
		private static object redsExportToPdfLock = new object();

		/// <summary>
		/// Removes all the invalid characters in a filename.
		/// </summary>
		/// <param name="filename">A string of the filename</param>
		/// <returns>
		/// A sanitized string of the filename.
		/// </returns>
		public static string RemoveInvalidChars(string filename)
		{
			// Splitting on every invalid char and concatenating the pieces removes those chars.
			// The invalid set depends on the platform, so "a:b.pdf" becomes "ab.pdf" only where
			// ':' is invalid.
			return string.Concat(filename.Split(Path.GetInvalidFileNameChars()));
		}

		/// <summary>
		/// Takes corner points in the Document's unit, with index 0 as one corner and index 2 as
		/// the opposite one, so at least three points are required. It returns the two corners of
		/// the rectangle mapped through the page's inverse rotation function.
		/// </summary>
		public static List<PointF> GetPdfPoints(List<PointF> points, int pageNumber, QualeZo.Models.Document doc)
		{
			PageRotationData pageRotation = doc.GetPageRotation(pageNumber);

			//Convert topleft to pdf rotated
			float topleftx = points[0].X * CoreConstants.StandardDPI;
			float toplefty = points[0].Y * CoreConstants.StandardDPI;
			// Abs makes the size positive whatever the order of the corners. For example, points
			// (1, 2) and (3, 5) give a rectangle at (1, 2) with size (2, 3), each value scaled by
			// StandardDPI.
			float bottomrightx = Math.Abs(points[2].X - points[0].X) * CoreConstants.StandardDPI;
			float bottomrighty = Math.Abs(points[2].Y - points[0].Y) * CoreConstants.StandardDPI;

			var input = new RectangleF(topleftx, toplefty, bottomrightx, bottomrighty);

			// The mapping comes from the page's rotation data, so the result depends on that
			// page's rotation and crop box.
			var rotatedRect = pageRotation.InverseRotationFunction(input);

			// The first point is the mapped rectangle's origin, and the second is origin plus
			// size.
			return new List<PointF>()
			{
				new PointF(rotatedRect.X, rotatedRect.Y),
				new PointF(rotatedRect.X + rotatedRect.Width, rotatedRect.Y + rotatedRect.Height)
			};
		}
	}
}
