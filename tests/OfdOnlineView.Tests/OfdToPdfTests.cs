/*
 * Integration tests for the OFD-to-PDF web service, run against live hosts. The fixture runs the
 * converter program on a background task at the scheme, host and port of AppParam.OfdToPdfUrl. It
 * then builds and starts the service host with a settable clock in its memory-cache options, waits
 * until the converter port accepts connections, builds a one-page OFD in memory and writes it and
 * a plain-text file into the base folder. Through IClassFixture, xUnit creates one ServiceFixture
 * for all tests in OfdToPdfTests, so they share its client, OFD bytes and clock. The tests check
 * JSON state codes from transtopdf, single retrieval and expiry through readPDF, and how getpdf
 * handles files and paths.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Internal;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ofdrw.Net.Core.Models;
using Ofdrw.Net.Layout.Builders;
using Ofdrw.Net.Packaging;
using Xunit;

namespace OfdOnlineView.Tests
{
    /// <summary>
    /// Starts the stand-in converter on the port of ofdToPdfUrl and the service through its own
    /// Program.BuildWebHost, both reading the host.json that the tests bring along.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Its BaseAddress is set to AppParam.WebUrl in the constructor, so relative paths such as
        /// "OfdToPdf/transtopdf" resolve against the service.
        /// </summary>
        public HttpClient Client { get; } = new HttpClient();
        public byte[] Ofd { get; }
        /// <summary>
        /// Shared by every test in the class, so a time moved forward by one test stays moved for
        /// the tests that run after it.
        /// </summary>
        public TestClock Clock { get; } = new TestClock();
        private readonly IWebHost _host;

        public ServiceFixture()
        {
            var converter = new Uri(AppParam.OfdToPdfUrl);
            // Main ends in app.Run, which blocks, so it runs on its own task.
            // GetLeftPart(Authority) keeps only the scheme, host and port and drops the path.
            Task.Run(() => OfdConverter.Program.Main(new[] { "--urls", converter.GetLeftPart(UriPartial.Authority) }));
            _host = Program.BuildWebHost(new string[0]);
            // The memory cache is made on the first request, with the clock set here.
            _host.Services.GetRequiredService<IOptions<MemoryCacheOptions>>().Value.Clock = Clock;
            // Start returns once the host is listening and does not block.
            _host.Start();
            Client.BaseAddress = new Uri(AppParam.WebUrl);
            // The converter was only queued on a task, so this waits until its port answers before
            // any test posts.
            WaitForPort(converter.Port);

            var builder = new OfdDocumentBuilder();
            builder.AddPage(new OfdPage
            {
                Index = 0,
                WidthMillimeters = 210,
                HeightMillimeters = 297,
                Elements = { new OfdTextElement { Text = "Hello OFD", FontName = "SimSun", FontSizeMillimeters = 4, XMillimeters = 20, YMillimeters = 20, WidthMillimeters = 80, HeightMillimeters = 10 } }
            });
            using (var ofd = new MemoryStream())
            {
                // A constructor cannot await, so the write is blocked on until it finishes.
                new OfdPackageWriter().WriteAsync(builder.Build(), ofd).GetAwaiter().GetResult();
                Ofd = ofd.ToArray();
            }
            // getpdf reads from the base folder "G:\" as the controller resolves it.
            File.WriteAllBytes(Path.GetFullPath("G:\\test.ofd"), Ofd);
            // Plain text with an .ofd name, used to check that getpdf answers Gone when conversion
            // fails.
            File.WriteAllText(Path.GetFullPath("G:\\bad.ofd"), "not an ofd");
        }

        /// <summary>
        /// Tries up to 300 TCP connects with 100 ms sleeps in between, about 30 seconds plus
        /// connect time. It returns on the first connect that succeeds and throws TimeoutException
        /// otherwise.
        /// </summary>
        private static void WaitForPort(int port)
        {
            for (var i = 0; i < 300; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("converter did not start on port " + port);
        }

        /// <summary>
        /// Parses the body whatever the HTTP status is, since the tests read the outcome from the
        /// JSON "state" field.
        /// </summary>
        public async Task<JObject> TransToPdf(string body)
        {
            var response = await Client.PostAsync("OfdToPdf/transtopdf", new StringContent(body, Encoding.UTF8, "application/json"));
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Sends the bytes as {"base64str": "&lt;base64&gt;"}.
        /// </summary>
        public Task<JObject> TransToPdf(byte[] data)
        {
            return TransToPdf(JsonConvert.SerializeObject(new { base64str = Convert.ToBase64String(data) }));
        }

        public void Dispose()
        {
            _host.Dispose();
            Client.Dispose();
        }
    }

    public class TestClock : ISystemClock
    {
        public DateTimeOffset UtcNow { get; set; } = DateTimeOffset.UtcNow;
    }

    public class OfdToPdfTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture _service;

        public OfdToPdfTests(ServiceFixture service)
        {
            _service = service;
        }

        private static void AssertPdf(byte[] data)
        {
            // Passes only if the first four bytes are the ASCII PDF header "%PDF".
            Assert.Equal("%PDF", Encoding.ASCII.GetString(data, 0, 4));
        }

        [Fact]
        public async Task TransToPdfConvertsAnOfd()
        {
            var result = await _service.TransToPdf(_service.Ofd);

            Assert.Equal(200, (int)result["state"]);
            Assert.False(string.IsNullOrEmpty((string)result["picid"]));
            AssertPdf(Convert.FromBase64String((string)result["base64pdf"]));
        }

        [Fact]
        public async Task ReadPdfHandsTheCachedPdfOutOnce()
        {
            var result = await _service.TransToPdf(_service.Ofd);
            // The picid returned by transtopdf is the key that readPDF looks the cached PDF up by.
            var url = "OfdToPdf/readPDF?file=" + result["picid"];

            var first = await _service.Client.GetAsync(url);
            Assert.Equal(HttpStatusCode.OK, first.StatusCode);
            Assert.Equal("application/pdf", first.Content.Headers.ContentType.MediaType);
            Assert.Equal(Convert.FromBase64String((string)result["base64pdf"]), await first.Content.ReadAsByteArrayAsync());
            // A second fetch of the same key answers 410 Gone, so each PDF is handed out only
            // once.
            Assert.Equal(HttpStatusCode.Gone, (await _service.Client.GetAsync(url)).StatusCode);

            // A PDF that is never fetched leaves the cache after ten minutes.
            var unread = await _service.TransToPdf(_service.Ofd);
            // Eleven minutes goes one minute past the ten-minute expiry, so the check does not
            // depend on the exact boundary.
            _service.Clock.UtcNow += TimeSpan.FromMinutes(11);
            Assert.Equal(HttpStatusCode.Gone, (await _service.Client.GetAsync("OfdToPdf/readPDF?file=" + unread["picid"])).StatusCode);
        }

        [Fact]
        public async Task GetPdfConvertsAFileFromTheBaseFolder()
        {
            var response = await _service.Client.GetAsync("OfdToPdf/getpdf?path=test.ofd");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("application/pdf", response.Content.Headers.ContentType.MediaType);
            AssertPdf(await response.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task TransToPdfReportsFailuresInItsState()
        {
            // Valid base64 that is not an OFD reaches conversion and fails there.
            var notOfd = await _service.TransToPdf(Encoding.UTF8.GetBytes("not an ofd"));
            Assert.Equal(500, (int)notOfd["state"]);
            Assert.StartsWith("转pdf失败！", (string)notOfd["message"]);

            // A JSON string rather than an object fails earlier and carries a different message
            // prefix.
            var notObject = await _service.TransToPdf("\"text\"");
            Assert.Equal(500, (int)notObject["state"]);
            Assert.StartsWith("ofd转换pdf时发生异常！", (string)notObject["message"]);
        }

        [Fact]
        public async Task GetPdfRefusesNonOfdFilesAndPathsOutsideTheBaseFolder()
        {
            Assert.Equal(HttpStatusCode.Gone, (await _service.Client.GetAsync("OfdToPdf/getpdf?path=bad.ofd")).StatusCode);
            // A path that climbs out of the base folder is refused with 400 before any file is
            // read.
            Assert.Equal(HttpStatusCode.BadRequest, (await _service.Client.GetAsync("OfdToPdf/getpdf?path=/../host.json")).StatusCode);
        }
    }
}
