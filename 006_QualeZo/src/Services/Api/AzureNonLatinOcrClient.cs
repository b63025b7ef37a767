/*
 * Runs OCR through the older Azure Computer Vision OCR endpoint and reshapes its answer into the
 * Read API result layout that the base client returns. PerformOCRRequest turns the document into
 * one bitmap and posts it as JPEG through MakeOCRRequest. It then reads the detected orientation
 * and primes the injected coordinate converter with the image size, angle and scale.
 * ConvertToReadAPIResult walks regions, lines and words, passing each word box through that
 * converter, so Setup must run before any conversion. Endpoint, key, token and logger come from
 * the base class.
 */
using QualeZo.Models.OCR;
using QualeZo.Resources;
using QualeZo.Services.AzureTools;
using QualeZo.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;


namespace QualeZo.Services.Api
{
    public class AzureNonLatinOcrClient : AzureOcrClient
    {
        /// <summary>
        /// Kept across calls; Setup overwrites its page geometry on each request, and every word
        /// conversion reads that geometry.
        /// </summary>
        private readonly INonLatinToVisionOcrCoordinateConverter nonLatinToVisionOcrCoordinateConverter;
        /// <summary>
        /// Maps the orientation name in the OCR response to a rotation in degrees; a name outside
        /// these four falls back to 0 at the lookup below.
        /// </summary>
        private readonly Dictionary<string, int> orientationMap = new Dictionary<string, int>()
        {
            { "Up", 0},
            { "Left", 90},
            { "Down", 180},
            { "Right", 270}
        };

        /// <summary>
        /// Passes the connection settings to the base client and keeps the converter for the
        /// coordinate rewrite.
        /// </summary>
        public AzureNonLatinOcrClient(
            INonLatinToVisionOcrCoordinateConverter _nonLatinToVisionOcrCoordinateConverter,
            string _endpoint,
            string _key,
            bool _previewOCR,
            CancellationToken _cancellationToken) : base(_endpoint, _key, _previewOCR, _cancellationToken)
        {
            nonLatinToVisionOcrCoordinateConverter = _nonLatinToVisionOcrCoordinateConverter;
        }

        /// <summary>
        /// Replaces the base class's submit-and-poll Read API flow with a single OCR call; failures
        /// come back as an Error string rather than as exceptions, except out-of-memory.
        /// </summary>
        public async override Task<OCRRequestResult> PerformOCRRequest(byte[] rawDocument)
        {
            try
            {
                // The document processor and the bitmap are both disposed when the method leaves,
                // including on the early null return and on any exception.
                using (DocumentProcessor OCRDocument = new DocumentProcessor(rawDocument))
                {
                    (Bitmap imageForPage, float scale) = OCRDocument.ConvertPageToBitmap();
                    // The bitmap stays alive until Setup has read its Width and Height, and is
                    // disposed only after the result has been built.
                    using (imageForPage)
                    {
                        // The endpoint receives the rendered page as JPEG bytes, not the original
                        // document bytes.
                        byte[] byteData = imageForPage.ConvertBitmapToJpeg();

                        JToken rawResults = await MakeOCRRequest(byteData).ConfigureAwait(false);

                        // MakeOCRRequest returns null only when the endpoint is not https, and
                        // that case is reported here as an unreadable PDF rather than as a
                        // connection error.
                        if (rawResults == null)
                        {
                            return new OCRRequestResult()
                            {
                                Error = CoreResources.OCR_PDFNotReadable
                            };
                        }

                        // The response must carry an orientation field; without it this line
                        // throws, and the general catch turns that into the unreadable-PDF error.
                        string orientation = rawResults["orientation"].Value<string>();
                        // Example: "Right" gives 270 and "Left" gives 90, while any unlisted name
                        // gives 0, so the page is treated as upright.
                        int angle = orientationMap.TryGetValue(orientation, out var result) ? result : 0;
                        // Setup must come before the page size getters and before
                        // ConvertToReadAPIResult below, because all of them read the geometry it
                        // stores.
                        nonLatinToVisionOcrCoordinateConverter.Setup(imageForPage.Width, imageForPage.Height, angle, scale);

                        // Mirrors the analyzeResult.readResults layout of the Read API with a
                        // single page numbered 1; unlike a polled Read API result it has no status
                        // field.
                        JToken analyzeResult = new JObject()
                        {
                            ["analyzeResult"] = new JObject()
                            {
                                ["readResults"] = new JArray()
                                {
                                    new JObject()
                                    {
                                        // Angle, width and height come from the converter after
                                        // Setup, not from the raw bitmap, and clockwiseOrientation
                                        // is fixed at 0.
                                        ["angle"] = nonLatinToVisionOcrCoordinateConverter.UniversalOcrTextAngle,
                                        ["page"] = 1,
                                        ["width"] = nonLatinToVisionOcrCoordinateConverter.GetTargetPageWidth(),
                                        ["height"] = nonLatinToVisionOcrCoordinateConverter.GetTargetPageHeight(),
                                        ["unit"] = "unit",
                                        ["clockwiseOrientation"] = 0,
                                        ["lines"] = ConvertToReadAPIResult(rawResults)
                                    }
                                }
                            }
                        };
                        return new OCRRequestResult()
                        {
                            RawResults = analyzeResult
                        };
                    }
                }
            }
            catch (TooManyRequestsException tooManyRequestException)
            {
                // Raised by MakeOCRRequest when the endpoint answers HTTP 429.
                logger?.Error("PerformOCRRequest Too Many Request Error", tooManyRequestException);
                return new OCRRequestResult()
                {
                    Error = CoreResources.OCR_PrivateUsageLimitReached
                };
            }
            catch (HttpRequestException httpRequestException)
            {
                // Also covers every non-success response other than 401 and 429, with the response
                // body as the exception message.
                logger?.Error("PerformOCRRequest HTTP Error", httpRequestException);
                return new OCRRequestResult()
                {
                    Error = CoreResources.OCR_EndpointUnreachable
                };
            }
            catch (UnauthorizedAccessException authorizationException)
            {
                // Raised by MakeOCRRequest when the endpoint answers HTTP 401.
                logger?.Error("PerformOCRRequest Authorization Error", authorizationException);
                return new OCRRequestResult()
                {
                    Error = CoreResources.OCR_IncorrectAzureKey
                };
            }
            catch (OutOfMemoryException)
            {
                // Out-of-memory is rethrown so it is never turned into an ordinary OCR error
                // result.
                throw;
            }
            catch (Exception ex)
            {
                // Anything else, such as a JSON parse failure or a malformed bounding box, becomes
                // an unreadable-PDF result.
                logger?.Error("PerformOCRRequest", ex);
                return new OCRRequestResult()
                {
                    Error = CoreResources.OCR_PDFNotReadable
                };
            }
        }

        /// <summary>
        /// Flattens all regions into one list of lines. A region or line without its array is
        /// skipped, and a line is added only when it has a words array. Each word keeps its text
        /// and gets an eight-number box made of four corner points.
        /// </summary>
        private JArray ConvertToReadAPIResult(JToken source)
        {
            JArray readApiLines = new JArray();

            if (source["regions"] != null)
            {
                foreach (JToken region in source["regions"])
                {
                    if (region["lines"] != null)
                    {
                        foreach (JToken line in region["lines"])
                        {
                            JObject readApiLine = new JObject();
                            JArray readApiWords = new JArray();
                            if (line["words"] != null)
                            {
                                foreach (JToken word in line["words"])
                                {
                                    JObject readApiWord = new JObject();

                                    // The box is read as a comma string in left, top, width,
                                    // height order; "10,20,30,40" yields left 10, top 20, width
                                    // 30, height 40. A missing or non-integer part throws and ends
                                    // in the caller's general catch.
                                    string[] boundingBox = word["boundingBox"].Value<string>().Split(',');
                                    int left = int.Parse(boundingBox[0], CultureInfo.InvariantCulture);
                                    int top = int.Parse(boundingBox[1], CultureInfo.InvariantCulture);
                                    int width = int.Parse(boundingBox[2], CultureInfo.InvariantCulture);
                                    int height = int.Parse(boundingBox[3], CultureInfo.InvariantCulture);

                                    // The converter takes width before top, unlike the string
                                    // order; its four points are flattened below into x,y pairs in
                                    // the order it returned them.
                                    var coordinates = nonLatinToVisionOcrCoordinateConverter.ConvertToVisionCoordinates(left, width, top, height);

                                    readApiWord["boundingBox"] = new JArray
                                    {
                                        coordinates[0].X, coordinates[0].Y,
                                        coordinates[1].X, coordinates[1].Y,
                                        coordinates[2].X, coordinates[2].Y,
                                        coordinates[3].X, coordinates[3].Y
                                    };

                                    readApiWord["text"] = word["text"];
                                    readApiWords.Add(readApiWord);
                                }
                                // A line whose words array is empty still gets an empty words list
                                // and is still added.
                                readApiLine["words"] = readApiWords;
                                readApiLines.Add(readApiLine);
                            }
                        }
                    }
                }
            }

            return readApiLines;
        }


        /// <summary>
        /// Posts the JPEG to the v2.0 OCR route with automatic language and orientation detection
        /// and returns the parsed JSON. The body is read before the status checks so it can serve
        /// as the error message.
        /// </summary>
        private async Task<JToken> MakeOCRRequest(byte[] byteData)
        {
            //support Japanese, Korean, Chinese,  Simplified, Chinese, Traditional, Russian, Arabic, Hindi, Vietnamese. lang=unk              
            //default detectOrientation=true
            //https://docs.microsoft.com/en-us/azure/cognitive-services/computer-vision/how-to/call-read-api#select-the-ocr-model
            //https://docs.microsoft.com/en-us/azure/cognitive-services/computer-vision/language-support
            //Documentation - https://westus.dev.cognitive.microsoft.com/docs/services/5adf991815e1060e6355ad44/operations/56f91f2e778daf14a499f21b

            using (HttpClient client = new DefaultCredentialsHttpClient()) // Keep default windows credentials for when apim authentication is enabled.
            {
                using (var content = new ByteArrayContent(byteData))
                {
                    client.DefaultRequestHeaders.Add(requestHeader_SubscriptionKey, this.apiKey);

                    string requestUrl = apiEndpoint + "/vision/v2.0/ocr?language=unk&detectOrientation=true";

                    // A non-https endpoint returns null before anything is sent, which the caller
                    // maps to an unreadable-PDF error.
                    if (!apiEndpoint.StartsWith("https://"))
                    {
                        logger?.Error("AzureNonLatinOCR endpoint does not start with 'https://', please update your endpoint");
                        return null;
                    }

                    content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    HttpResponseMessage response = await client.PostAsync(requestUrl, content, cancellationToken).ConfigureAwait(false);
                    string contentString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    // Status checks run in this order: 401 and 429 map to dedicated exceptions
                    // that PerformOCRRequest turns into specific messages, and any other
                    // non-success code becomes an HttpRequestException.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new UnauthorizedAccessException();
                    }
                    if (response.StatusCode == (HttpStatusCode) 429) //There are too many recent requests.
                    {
                        throw new TooManyRequestsException();
                    }

                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException(contentString);
                    }

                    // A success response whose body is not valid JSON throws here and reaches the
                    // caller's general catch.
                    return JToken.Parse(contentString);
                }
            }
        }
    }
}
