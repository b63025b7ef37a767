using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Program.Tests.Servers
{
    /// <summary>
    /// Starts the stand-in server (stubs/Servers) with dotnet on a free 127.0.0.1 port over HTTPS, with its
    /// own key and an empty data folder. The certificate comes from stubs/Servers/setup-cert.sh.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        /// <summary>
        /// The server is started with this key, and every request carrying another key, such as
        /// "wrong-key", is refused.
        /// </summary>
        public const string Key = "test-key-3f9a";

        private readonly Process process;

        private readonly StringBuilder log = new();

        public StandInServer()
        {
            // Each fixture gets its own empty data folder, which Dispose deletes.
            DataFolder = Directory.CreateTempSubdirectory("stand-in-").FullName;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 makes the system pick a free port. The listener is stopped at once so that
            // the server can bind that port.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            BaseUrl = $"https://127.0.0.1:{port}";

            // Output is redirected into the log, so a failed start can report what the server
            // printed.
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            // The server assembly's file is run with dotnet, together with the URL, the key and
            // the data folder.
            foreach (string argument in new[] { typeof(global::Servers.Program).Assembly.Location, "--urls", BaseUrl, "--key", Key, "--data", DataFolder })
            {
                info.ArgumentList.Add(argument);
            }
            process = Process.Start(info);
            // Output and error events arrive on separate threads, so both append under the same
            // lock.
            process.OutputDataReceived += (_, e) => { lock (log) { log.AppendLine(e.Data); } };
            process.ErrorDataReceived += (_, e) => { lock (log) { log.AppendLine(e.Data); } };
            // Reading both streams keeps the pipes drained; a full pipe would block the server's
            // writes.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            using var client = new HttpClient();
            // The health URL is polled every 200 ms for up to 60 s.
            for (var deadline = DateTime.UtcNow.AddSeconds(60); ; Thread.Sleep(200))
            {
                try
                {
                    // Result wraps request failures in AggregateException, which is why the
                    // catches below filter on that type.
                    if (client.GetAsync(BaseUrl + "/license/api/health").Result.IsSuccessStatusCode)
                    {
                        break;
                    }
                }
                catch (AggregateException) when (!process.HasExited && DateTime.UtcNow < deadline)
                {
                }
                catch (AggregateException e)
                {
                    // Once the process has exited or the deadline has passed, the start fails with
                    // everything the server printed.
                    throw new InvalidOperationException("The stand-in server did not start: " + log, e);
                }
            }
        }

        public string BaseUrl { get; }

        public string DataFolder { get; }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            process.Dispose();
            // The folder is deleted only after the process has exited, so the server no longer
            // holds files inside it.
            Directory.Delete(DataFolder, true);
        }
    }

    /// <summary>
    /// An invoice-like one-page PDF: two "label: value" lines and a three-column table.
    /// </summary>
    public static class TestDocuments
    {
        public static readonly string[] Lines = { "Invoice Number: INV-1001", "Date: 2024-01-15" };

        public static readonly string[][] Table = { new[] { "Item", "Quantity", "Price" }, new[] { "Apples", "3", "4.50" }, new[] { "Pears", "12", "30.00" } };

        /// <summary>
        /// Helvetica (standard 14) text at 16 pt, so its words are in the text layer.
        /// </summary>
        public static byte[] TextPdf()
        {
            var content = new StringBuilder();
            for (int i = 0; i < Lines.Length; i++)
            {
                // Each line is its own text object at 16 pt, placed from the bottom left: y 720,
                // then y 690.
                content.Append($"BT /F1 16 Tf 72 {720 - 30 * i} Td ({Lines[i]}) Tj ET\n");
            }
            for (int row = 0; row < Table.Length; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    // The columns start at x 72, 242 and 412, and the rows sit at y 620, 590 and
                    // 560.
                    content.Append($"BT /F1 16 Tf {72 + 170 * column} {620 - 30 * row} Td ({Table[row][column]}) Tj ET\n");
                }
            }
            var document = new PdfDocument();
            PdfPage page = document.AddPage();
            // The page is 612 by 792 pt with its origin at the bottom left, which is where the y
            // values above are measured from.
            page.MediaBox = new PdfRectangle(new XPoint(0, 0), new XPoint(612, 792));
            var font = new PdfDictionary(document);
            font.Elements["/Type"] = new PdfName("/Font");
            font.Elements["/Subtype"] = new PdfName("/Type1");
            // Helvetica is a standard 14 font, so no font file has to be embedded for the text
            // layer.
            font.Elements["/BaseFont"] = new PdfName("/Helvetica");
            var fonts = new PdfDictionary(document);
            fonts.Elements["/F1"] = font;
            page.Resources.Elements["/Font"] = fonts;
            page.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes(content.ToString()));
            using var stream = new MemoryStream();
            // Passing false leaves the MemoryStream open, so ToArray can still read it.
            document.Save(stream, false);
            return stream.ToArray();
        }

        /// <summary>
        /// The same page as a scan: the text PDF rendered by pdftoppm and put into a new PDF as its only image.
        /// </summary>
        public static byte[] ScannedPdf()
        {
            string folder = Directory.CreateTempSubdirectory("scan-").FullName;
            try
            {
                File.WriteAllBytes(Path.Combine(folder, "text.pdf"), TextPdf());
                // pdftoppm must be on the path. -singlefile writes "page.png" without a
                // page-number suffix, at 150 dpi.
                var info = new ProcessStartInfo("pdftoppm", new[] { "-r", "150", "-png", "-singlefile", "text.pdf", "page" }) { WorkingDirectory = folder };
                using (var render = Process.Start(info))
                {
                    // The image is read only after the renderer exits; its exit code is not
                    // checked.
                    render.WaitForExit();
                }
                var document = new PdfDocument();
                PdfPage page = document.AddPage();
                page.Width = XUnit.FromPoint(612);
                page.Height = XUnit.FromPoint(792);
                using (var graphics = XGraphics.FromPdfPage(page))
                using (var image = XImage.FromFile(Path.Combine(folder, "page.png")))
                {
                    // The image covers the whole 612 by 792 pt page, so the scan keeps the text
                    // PDF's coordinates.
                    graphics.DrawImage(image, 0, 0, 612, 792);
                }
                using var stream = new MemoryStream();
                document.Save(stream, false);
                return stream.ToArray();
            }
            finally
            {
                // The temp folder is removed even when rendering or reading fails.
                Directory.Delete(folder, true);
            }
        }
    }
}
