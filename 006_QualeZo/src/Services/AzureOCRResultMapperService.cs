/*
 * Turns Azure OCR output into per-document lists of pages that hold lines of positioned words,
 * rescaling coordinates from Azure's page units to the document's own page size. Two JSON shapes
 * are handled. The older read result may have its lines split where words sit far apart. The
 * Document Intelligence result has its words grouped into lines by rectangle. Each request's
 * result pairs by position with an array that maps an Azure page index to a document and page
 * number. A separate entry point maps one already parsed Document Intelligence result, tables
 * included, for a single document.
 */
using IxdeLia.AzureDocumentIntelligence.Models.Result;
using IxdeLia.AzureDocumentIntelligence.Services;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Models.OCR;
using QualeZo.Utils;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using ADIRectangle = Azure.AI.FormRecognizer.DocumentAnalysis.BoundingRegion;
using ADIResult = Azure.AI.FormRecognizer.DocumentAnalysis.AnalyzeResult;
using DocumentPage = Azure.AI.FormRecognizer.DocumentAnalysis.DocumentPage;
using DocumentTableCellKind = Azure.AI.FormRecognizer.DocumentAnalysis.DocumentTableCellKind;

namespace QualeZo.Services
{
    public static class AzureOCRResultMapperService
    {
        /// <summary>
        /// Get words by document from azure result.
        /// </summary>
        /// <param name="resultsByRequest">JToken[] of azure requests.</param>
        /// <param name="requestMap">One to many. One task request to multiple documents and pages.</param>
        /// <returns>Dictionary of documents with pages of words.</returns>
        public static Dictionary<Document, List<IAzurePage>> GetWordsByDocumentFromAzureJson( //Pdf and Image
            List<OCRDocumentMap[]> requestMap,
            JToken?[] resultsByRequest,
            EngineType engineType)
        {
            Dictionary<Document, List<IAzurePage>> result = null!;

            // Only the Document Intelligence engine takes the typed-model path; every other engine
            // type is read as the older read-result JSON.
            if (engineType == EngineType.AzureDocumentIntelligenceOCR)
            {
                result = GetAzureDocumentIntelligenceOCRMapping(requestMap, resultsByRequest);
            }
            else
            {
                result = GetAzureOCRMapping(requestMap, resultsByRequest);
            }

            return result;
        }

        /// <summary>
        /// Converts azure output to our Azure page object 
        /// </summary>
        /// <param name="azureResult"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        ///
        public static List<IAzurePage> MapAzureDIObjectToOCRObject(ADIResult azureResult, Document document)
        {
            List<IAzurePage> azurePages = new List<IAzurePage>();

            foreach (var page in azureResult.Pages) // this is one page of one document
            {
                // The width and height table is keyed by page number and read here with Azure's
                // PageNumber, so the two numberings must agree for the lookup to find an entry.
                var documentMaxPageWidthHeight = document.GetWidthHeightByPage(); 
                float documentPageWidth = (float)documentMaxPageWidthHeight[page.PageNumber].Item1;
                float documentPageHeight = (float)documentMaxPageWidthHeight[page.PageNumber].Item2;

                // Word angles are measured against the document's stored rotation, while the angle
                // Azure detected is kept on the page object instead.
                var pageRotation = document.GetPageRotation(page.PageNumber);

                // Convert lines to IWords list.
                List<List<IWord>> linesInPage = new List<List<IWord>>();

                foreach (var line in page.Lines)
                {
                    // Each Azure line becomes one list of words in Azure's word order, with no
                    // splitting on this path.
                    var lineWords = line.GetWords()
                                    .Select(w =>
                                        MapToIWord(
                                            w.BoundingPolygon,
                                            w.Content,
                                            pageRotation.Rotation, // azurePageAngle
                                            page.Width, // azurePageWidth
                                            page.Height, // azurePageHeight,
                                            documentPageWidth, // documentPageWidth
                                            documentPageHeight
                                        )
                                    )
                                    .ToList();
                    linesInPage.Add(lineWords);
                }

                // Convert tables to AzureTable list.
                var azureTables = new List<IAzureTable>();

                foreach (var table in azureResult.Tables)
                {
                    // A table is taken for this page when any of its regions lies on it; all its
                    // cells and regions are then converted with this page's dimensions, whichever
                    // page they sit on.
                    if (table.BoundingRegions.Any(r => r.PageNumber == page.PageNumber))
                    {
                        var cells = new List<IAzureCell>();

                        foreach (var cell in table.Cells)
                        {
                            var cellLocations = GetLocations(cell.BoundingRegions, page, documentPageWidth, documentPageHeight);

                            // The three header flags come from one Kind value, so at most one is
                            // true, and a cell of any other kind has all three false.
                            cells.Add(new AzureCell(
                                cellLocations,
                                cell.RowIndex,
                                cell.RowSpan,
                                cell.ColumnIndex,
                                cell.ColumnSpan,
                                cell.Content,
                                cell.Kind == DocumentTableCellKind.RowHeader,
                                cell.Kind == DocumentTableCellKind.ColumnHeader,
                                cell.Kind == DocumentTableCellKind.StubHead));
                        }

                        var tableLocations = GetLocations(table.BoundingRegions, page, documentPageWidth, documentPageHeight);

                        azureTables.Add(new AzureTable(page.PageNumber, tableLocations, cells));
                    }
                }

                // Convert Azure page to AzureDIPage model.
                var azurePage = new AzureDIPage(page.PageNumber, linesInPage, azureTables, page.Angle);

                azurePages.Add(azurePage);
            }

            return azurePages;
        }

        /// <summary>
        /// Get bounding box points of the bounding polygons
        /// </summary>
        /// <param name="boundingRegions"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        private static List<RectangleF> GetLocations(IReadOnlyList<ADIRectangle> boundingRegions, DocumentPage page, float documentPageWidth, float documentPageHeight)
        {
            // One rectangle per region, in the regions' order; an empty region list gives an empty
            // list.
            List<RectangleF> locations = new List<RectangleF>();
            foreach (var boundingRegion in boundingRegions)
            {
                var rectangle = ConvertBoundingPolygonToRectangleF(boundingRegion.BoundingPolygon, page.Width, page.Height, documentPageWidth, documentPageHeight);
                locations.Add(rectangle);
            }
            return locations;
        }

        public static IWord MapToIWord(
            IReadOnlyList<PointF> boundingPolygon,
            string content,
            float azurePageAngle,
            float? azurePageWidth,
            float? azurePageHeight,
            float documentPageWidth,
            float documentPageHeight)
        {
            // The angle comes from polygon points 0 and 3, measured relative to the angle passed
            // in, so the polygon needs at least four points.
            double wordAngle = QualeZo.Utils.MathUtils.CalculateRotationAngleRelativeToPageAngle(
                    boundingPolygon[0].X,
                    boundingPolygon[0].Y,
                    boundingPolygon[3].X,
                    boundingPolygon[3].Y,
                    azurePageAngle);

            var rectangle = ConvertBoundingPolygonToRectangleF(boundingPolygon, azurePageWidth, azurePageHeight, documentPageWidth, documentPageHeight);
            var azureWord = new AzureWord(
                wordAngle,
                rectangle,
                content);

            return azureWord;
        }

        /// <summary>
        /// This function converts bounding polygon(8 point coordinates(X,Y) in document analysis result) 
        /// to a RectangleF with the 4 min max X,Y value in the 8 coordinate points
        /// </summary>
        /// <param name="boundingPolygon"></param>
        /// <param name="pageWidth"></param>
        /// <param name="pageHeight"></param>
        /// <param name="documentPageWidth"></param>
        /// <param name="documentPageHeight"></param>
        /// <returns></returns>
        private static RectangleF ConvertBoundingPolygonToRectangleF(IReadOnlyList<PointF> boundingPolygon, float? pageWidth, float? pageHeight, float documentPageWidth, float documentPageHeight)
        {
            // Only the opposite corners 0 and 2 are read; the minimum and absolute difference keep
            // the size positive when rotated text puts corner 2 left of or above corner 0.
            float x1 = boundingPolygon[0].X;
            float x2 = boundingPolygon[2].X;
            float y1 = boundingPolygon[0].Y;
            float y2 = boundingPolygon[2].Y;

            float x = Math.Min(x1, x2);
            float y = Math.Min(y1, y2);
            float width = Math.Abs(x2 - x1);
            float height = Math.Abs(y2 - y1);

            // A missing or zero Azure page size falls back to the document size, which makes the
            // scale 1 and leaves coordinates unchanged.
            float maxPageWidth = pageWidth.HasValue && pageWidth.Value != 0 ? pageWidth.Value : documentPageWidth;
            float maxPageHeight = pageHeight.HasValue && pageHeight.Value != 0 ? pageHeight.Value : documentPageHeight;

            // Example: an Azure page 8.5 wide on a document page 612 wide gives a scale of 72, so
            // x = 1.0 maps to 72 and a width of 0.5 to 36.
            float widthScale = documentPageWidth / maxPageWidth;
            float heightScale = documentPageHeight / maxPageHeight;

            var rectangle = new RectangleF(
                x * widthScale,
                y * heightScale, 
                width * widthScale,
                height * heightScale);

            return rectangle;
        }

        #region GetWordsByDocumentFromAzureJson supporting methods

        #region GetAzureOCRMapping

        /// <summary>
        /// Get azure results by each document, page.
        /// </summary>
        /// <param name="resultsByRequest">JToken[] of azure requests.</param>
        /// <param name="requestMap">One to many. One task request to multiple documents and pages.</param>
        /// <returns>Dictionary of documents with pages of words.</returns>
        private static Dictionary<Document, List<IAzurePage>> GetAzureOCRMapping(
            List<OCRDocumentMap[]> requestMap,
            JToken?[] resultsByRequest)
        {
            Dictionary<Document, List<IAzurePage>> result = new Dictionary<Document, List<IAzurePage>>();
            // Caches each document's page size table so it is built once per document across all
            // requests and pages.
            Dictionary<Document, Dictionary<int, (double, double)>> pagewidthHeights = new Dictionary<Document, Dictionary<int, (double, double)>>();

            //iterate each result of request
            for (int resultIndex = 0; resultIndex < resultsByRequest.Length; resultIndex++)
            {
                // Results and map entries share the index, so skipping a null result also skips
                // its map entry.
                if (resultsByRequest[resultIndex] is null) continue;

                JToken azureJson = resultsByRequest[resultIndex]!;
                OCRDocumentMap[] docPages = requestMap[resultIndex];

                //azure result json by page in request. Each page is a different document in each documentpagemap. 
                foreach (JToken readResults in azureJson["analyzeResult"]["readResults"])
                {
                    // Azure's page value is used directly as the index into this request's map, so
                    // the map must be laid out to match it.
                    int pageIndex = (int)readResults["page"];

                    // Map slots that hold no Document are skipped, and their pages produce
                    // nothing.
                    if (docPages[pageIndex].Doc is not Document document) continue;
                    int documentPageNumber = docPages[pageIndex].Page;

                    if (!pagewidthHeights.ContainsKey(document))
                    {
                        pagewidthHeights[document] = document.GetWidthHeightByPage();
                    }
                    var widthHeight = pagewidthHeights[document][documentPageNumber];
                    double documentWidth = widthHeight.Item1;
                    double documentHeight = widthHeight.Item2;

                    //to get back to 1:1 of under/spanning words & lines in azure response back to document 
                    float horizontalDpi = Convert.ToSingle(documentWidth) / (float)readResults["width"];
                    float verticalDpi = Convert.ToSingle(documentHeight) / (float)readResults["height"];

                    var pageRotation = document.GetPageRotation(documentPageNumber);

                    double azurePageAngle = (double)readResults["angle"];

                    //mapping the lines with words/boundingbox and each word can be split into 2-3 more lines
                    var linesInPage = new List<List<IWord>>();
                    foreach (JToken line in readResults["lines"])
                    {
                        // Adding split word/line because this azure is compeletely different
                        var subLines = MapAzureOcrLine(line, horizontalDpi, verticalDpi, pageRotation.Rotation);
                        linesInPage.AddRange(subLines);
                    }

                    AzurePage currentPageObject = new(
                        documentPageNumber,
                        linesInPage,
                        (float)azurePageAngle
                    );

                    // Pages are appended to the document's list in the order results arrive, which
                    // need not be page order.
                    result.UpsertElement(document, currentPageObject);
                }
            }

            return result;
        }

        /// <summary>
        /// Maps azure OCR line to list of <see cref="IWord"/>
        /// </summary>
        /// <param name="line"></param>
        /// <param name="horizontalDpi"></param>
        /// <param name="verticalDpi"></param>
        /// <returns></returns>
        public static IEnumerable<List<IWord>> MapAzureOcrLine(
            JToken line,
            float horizontalDpi,
            float verticalDpi,
            int pageAngle)
        {
            var words = new List<IWord>();
            // Words keep Azure's order within the line, which the splitting step relies on when it
            // compares each word with the one before.
            foreach (JToken word in line["words"])
            {
                var azureWord = MapAzureOcrWord(word, horizontalDpi, verticalDpi, pageAngle);
                words.Add((IWord)azureWord);
            }
            return SplitIntoMultipleLines(words);
        }

        /// <summary>
        /// Maps azure OCR word to <see cref="AzureWord"/>.
        /// </summary>
        /// <param name="word"></param>
        /// <param name="horizontalDpi"></param>
        /// <param name="verticalDpi"></param>
        /// <returns></returns>
        public static AzureWord MapAzureOcrWord(
            JToken word,
            float horizontalDpi,
            float verticalDpi,
            int pageAngle)
        {
            //processing boundingbox - needs to cut the boundingbox if it's overflowed
            JToken boundingBox = word["boundingBox"];
            string match = (string)word["text"];

            // The box holds eight numbers, x and y of four corners; corners 0 and 2 give the
            // rectangle and corners 0 and 3 give the angle.
            float x1 = (float)boundingBox[0];
            float y1 = (float)boundingBox[1];
            float x2 = (float)boundingBox[4];
            float y2 = (float)boundingBox[5];

            float x3 = (float)boundingBox[6];
            float y3 = (float)boundingBox[7];

            double wordAngle = MathUtils.CalculateRotationAngleRelativeToPageAngle(x1, y1, x3, y3, pageAngle);

            float width = x2 - x1;
            float height = y2 - y1;

            // Rotated text can put corner 2 above or left of corner 0; the origin then moves to
            // corner 2 and the size is made positive, e.g. x1 = 100 and x2 = 40 give width -60, so
            // x1 becomes 40 and width 60.
            if (height < 0)
            {
                y1 = y2;
                height = Math.Abs(height);
            }

            if (width < 0)
            {
                x1 = x2;
                width = Math.Abs(width);
            }

            // Scaling comes after the flip, so the origin is the top-left corner in document
            // units.
            var rectangle = new RectangleF(
                x1 * horizontalDpi,
                y1 * verticalDpi,
                width * horizontalDpi,
                height * verticalDpi);

            var azureWord = new AzureWord(
                wordAngle,
                rectangle,
                match);
            return azureWord;
        }

        /// <summary>
        /// Splits a line which has abnormally large horizontal line/gaps into multiple line/gaps to increase the potential in finding a matching text in snippers.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private static IEnumerable<List<IWord>> SplitIntoMultipleLines(List<IWord> line)
        {
            var results = new List<List<IWord>>();

            // Skip processing if the line is empty.
            if (!line.Any())
            {
                return results;
            }

            // startIndex is the first word of the group being built and linkedWordCount its
            // length; the group grows until a word is too far from the word before it.
            int startIndex = 0;
            int linkedWordCount = 1;

            // height and width hold the largest word height and width in the current group, so the
            // allowed gap grows with the biggest word seen so far.
            float height = line.First().Rectangle.Height;
            float width = line.First().Rectangle.Width;

            while (startIndex + linkedWordCount < line.Count)
            {
                var word1 = line[startIndex + linkedWordCount];
                var word2 = line[startIndex + linkedWordCount - 1];

                var heightWord1 = Math.Max(height, word1.Rectangle.Height);
                var widthWord1 = Math.Max(width, word1.Rectangle.Width);

                // Example: words 20 wide and 10 tall give a gap of 40, so a word 30 units right of
                // its neighbour joins the group and one 50 units away starts a new one.
                var gap = 2 * Math.Max(heightWord1, widthWord1);

                // A space is negative when the rectangles overlap on that axis, which counts as
                // close; both axes must be under the gap to link.
                var verticalSpace = GetVerticalSpaceBetweenRectangles(word1.Rectangle, word2.Rectangle);
                var horizonalSpace = GetHorizontalSpaceBetweenRectangles(word1.Rectangle, word2.Rectangle);

                //If the space between the current and previous word is small enough, link them together.
                if (verticalSpace < gap && horizonalSpace < gap)
                {
                    height = heightWord1;
                    width = widthWord1;
                    linkedWordCount++;
                    continue;
                }

                // The group closes at a word that is too far away, and the running sizes restart
                // from that word, which begins the next group.
                results.Add(line.Skip(startIndex).Take(linkedWordCount).ToList());

                height = word1.Rectangle.Height;
                width = word1.Rectangle.Width;
                startIndex += linkedWordCount;
                linkedWordCount = 1;
            }

            // Don't split if all words are linked.
            if (linkedWordCount == line.Count)
            {
                return new List<IWord>[] { line };
            }

            // The last open group is never added inside the loop, so it is added here.
            results.Add(line.Skip(startIndex).Take(linkedWordCount).ToList());
            return results;
        }

        /// <summary>
        /// Gets the shortest horizontal distance between two rectangle.
        /// </summary>
        /// <param name="a">Rectangle A</param>
        /// <param name="b">Rectangle B</param>
        /// <returns></returns>
        private static float GetHorizontalSpaceBetweenRectangles(RectangleF a, RectangleF b)
        {
            // Measured from the right edge of the rectangle further left to the left edge of the
            // other; the result is negative when they overlap horizontally or share a left edge.
            if (a.Left < b.Left)
            {
                return b.Left - a.Right;
            }
            return a.Left - b.Right;
        }

        /// <summary>
        /// Gets the shortest vertical distance between two rectangle.
        /// </summary>
        /// <param name="a">Rectangle A</param>
        /// <param name="b">Rectangle B</param>
        /// <returns></returns>
        private static float GetVerticalSpaceBetweenRectangles(RectangleF a, RectangleF b)
        {
            // Measured from the bottom of the higher rectangle to the top of the other; the result
            // is negative when they overlap vertically or share a top edge.
            if (a.Top < b.Top)
            {
                return b.Top - a.Bottom;
            }
            return a.Top - b.Bottom;
        }

        #endregion

        #region GetAzureDocumentIntelligenceOCRMapping

        /// <summary>
        /// Get azure results by each document, page.
        /// </summary>
        /// <param name="resultsByRequest">JToken[] of azure requests.</param>
        /// <param name="requestMap">One to many. One task request to multiple documents and pages.</param>
        /// <returns>Dictionary of documents with pages of words.</returns>
        private static Dictionary<Document, List<IAzurePage>> GetAzureDocumentIntelligenceOCRMapping(
            List<OCRDocumentMap[]> requestMap,
            JToken?[] resultsByRequest)
        {
            Dictionary<Document, List<IAzurePage>> result = new Dictionary<Document, List<IAzurePage>>();
            Dictionary<Document, Dictionary<int, (double, double)>> pagewidthHeights = new Dictionary<Document, Dictionary<int, (double, double)>>();

            //iterate each result of request
            for (int resultIndex = 0; resultIndex < resultsByRequest.Length; resultIndex++)
            {
                if (resultsByRequest[resultIndex] is null) continue;


                // The Korean word combining step runs on the raw token before the token is
                // deserialized into the typed result.
                KoreanOCRResultProcessor.CombineKoreanWords(resultsByRequest[resultIndex]!);
                AnalyzeDocumentResult azureResult = AzureDocumentIntelligenceService.DeserializeToResultModel(resultsByRequest[resultIndex]!);

                if (resultsByRequest is null) continue;

                OCRDocumentMap[] docPages = requestMap[resultIndex];

                //azure result json by page in request. Each page is a different document in each documentpagemap. 
                foreach (Page azureResultPage in azureResult.AnalyzeResult.Pages)
                {
                    // On this path the page's PageNumber, rather than a separate page field,
                    // indexes this request's map.
                    int pageIndex = azureResultPage.PageNumber;

                    if (docPages[pageIndex].Doc is not Document document) continue;
                    int documentPageNumber = docPages[pageIndex].Page;

                    if (!pagewidthHeights.ContainsKey(document))
                    {
                        pagewidthHeights[document] = document.GetWidthHeightByPage();
                    }
                    var widthHeight = pagewidthHeights[document][documentPageNumber];

                    // Both scales are document size over Azure size; Width, Height and Angle stay
                    // in Azure units because the rotation pivot is taken in those units.
                    PageCoordinate pageCoordinate = new PageCoordinate
                    {
                        Angle = azureResultPage.Angle,
                        Height = azureResultPage.Height,
                        Width = azureResultPage.Width,
                        HorizontalDpi = Convert.ToSingle(widthHeight.Item1) / azureResultPage.Width,
                        VerticalDpi = Convert.ToSingle(widthHeight.Item2) / azureResultPage.Height
                    };

                    //words
                    var linesInPage = new List<List<IWord>>();
                    // Pool of words not yet placed in a line; each entry carries the rotated
                    // rectangle used for grouping and an AzureWord holding the unrotated one.
                    var wordIndexValues = new List<IndexValue<AzureWord>>();

                    foreach (Word word in azureResultPage.Words)
                    {
                        (RectangleF Rectangle, RectangleF UnrotatedRectangle) indexRectangles = GetRotatedRectangle(word.Polygon, pageCoordinate);

                        // Every word takes the page's angle as its own, while the read-result path
                        // computes an angle per word.
                        var indexValue = new IndexValue<AzureWord>
                        {
                            Value = new AzureWord(azureResultPage.Angle, indexRectangles.UnrotatedRectangle, word.Content),
                            Rectangle = indexRectangles.Rectangle,
                        };
                        wordIndexValues.Add(indexValue);
                    }

                    // Line and word rectangles are both rotated by the page angle, so grouping
                    // compares them in the same straightened frame.
                    foreach (Line line in azureResultPage.Lines)
                    {
                        var lineRectangle = GetRotatedRectangle(line.Polygon, pageCoordinate).Rectangle;
                        var groupedWords = IndexUtils.GroupWordsByLine(wordIndexValues, lineRectangle);
                        if (groupedWords is not null && groupedWords.Any())
                        {
                            // Claimed words leave the pool so that no word lands in two lines;
                            // words that no line claims stay in the pool and do not appear on the
                            // page.
                            wordIndexValues.RemoveAll(x => groupedWords.Contains(x));
                            linesInPage.Add(groupedWords.Select(x => (IWord)x.Value).ToList());
                        }
                    }

                    AzurePage currentPageObject = new(
                        documentPageNumber,
                        linesInPage,
                        pageCoordinate.Angle
                    );

                    result.UpsertElement(document, currentPageObject);
                }
            }

            return result;
        }

        private static (RectangleF Rectangle, RectangleF UnrotatedRectangle) GetRotatedRectangle(List<float> rectangle, PageCoordinate pageCoordinate)
        {
            // The polygon must be four x,y pairs; a null list or any other count throws.
            if (rectangle is null || rectangle.Count != 8)
            {
                throw new ArgumentException("Input array must contain exactly 8 float number.");
            }

            PointF[] pts = new PointF[4];
            pts[0] = new PointF(rectangle[0], rectangle[1]);
            pts[1] = new PointF(rectangle[2], rectangle[3]);
            pts[2] = new PointF(rectangle[4], rectangle[5]);
            pts[3] = new PointF(rectangle[6], rectangle[7]);
            (float x1, float y1) = IndexUtils.FindTopLeftCoordinates(pts);
            (float x2, float y2) = IndexUtils.FindBottomRightCoordinates(pts);

            float width = Math.Abs(x2 - x1);
            float height = Math.Abs(y2 - y1);

            // This is the scaled box of the polygon as Azure gave it; with a zero angle it is also
            // returned as the rotated rectangle.
            var unrotatedRectangle = new RectangleF(
                x1 * pageCoordinate.HorizontalDpi,
                y1 * pageCoordinate.VerticalDpi,
                width * pageCoordinate.HorizontalDpi,
                height * pageCoordinate.VerticalDpi);

            RectangleF rotatedRectangle = unrotatedRectangle;
            if (pageCoordinate.Angle != 0)
            {
                using (Matrix matrix = new Matrix())
                {
                    // Points are rotated by the negative page angle, in degrees, around the point
                    // (page width, page height) in Azure units before any scaling, and
                    // TransformPoints changes pts in place.
                    matrix.RotateAt(-pageCoordinate.Angle, new PointF(pageCoordinate.Width, pageCoordinate.Height));
                    matrix.TransformPoints(pts);
                }

                (x1, y1) = IndexUtils.FindTopLeftCoordinates(pts);
                (x2, y2) = IndexUtils.FindBottomRightCoordinates(pts);

                width = Math.Abs(x2 - x1);
                height = Math.Abs(y2 - y1);

                // Bounds of the rotated points, scaled the same way as the unrotated box.
                rotatedRectangle = new RectangleF(
                    x1 * pageCoordinate.HorizontalDpi,
                    y1 * pageCoordinate.VerticalDpi,
                    width * pageCoordinate.HorizontalDpi,
                    height * pageCoordinate.VerticalDpi);
            }

            return (rotatedRectangle, unrotatedRectangle);
        }
        #endregion
    }

    #endregion
}
