/*
 * Tests that a book stored as a ZIP under a temporary folder is served through
 * HttpResponseProvider, either whole or by byte range, and that an online book's start page keeps
 * its query token. Provider writes the ZIP and wires a ContainerFactory to a fake file manager
 * that reads the real disk. It then opens the book in a ContainerManager by its path and returns a
 * provider over that manager. Each test case calls Provider once, and Dispose removes the folder
 * afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Container;
using Mivovan.Core.Services.Content;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.HttpService;
using Mivovan.Core.Services.KeySource.Interfaces;
using Xunit;

namespace Mivovan.Tests.Core
{
    /// <summary>
    /// A downloaded book (a ZIP stored as Books/&lt;udid&gt;) opened through ContainerFactory and
    /// ContainerManager and served by HttpResponseProvider, as the local server would ask for it.
    /// </summary>
    public class BookContentTests : IDisposable
    {
        /// <summary>
        /// Unique per instance, and xUnit makes a new instance for each test case, so no two cases
        /// share book files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "mivovan-core-" + Guid.NewGuid().ToString("N"));

        public void Dispose() => Directory.Delete(_folder, true);

        private async Task<HttpResponseProvider> Provider()
        {
            // Runs before any core code, which reads the device platform.
            PlatformServices.EnsureAndroid();
            // The file has no extension; its name is the first segment of the request URIs below.
            var book = Path.Combine(_folder, "Books", "5820-97e7");
            Directory.CreateDirectory(Path.GetDirectoryName(book));
            // One ten-byte ASCII entry, so byte offsets equal character offsets in the range
            // cases. The BOM-less UTF8Encoding keeps three extra bytes from shifting every range.
            using (var zip = ZipFile.Open(book, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("index.html").Open(), new UTF8Encoding(false)))
            {
                writer.Write("0123456789");
            }

            // The fake answers only these two calls, mapping them onto the real file system; each
            // handler gets the call's arguments as an object array.
            var fileManager = Fake<IFileManager>.Create(
                ("FolderExists", args => Directory.Exists((string)args[0])),
                ("OpenRead", args => (Stream)File.OpenRead((string)args[0])));
            var factory = new ContainerFactory(fileManager, null, null, Fake<ILogger>.Create(), null, null, null, null, null);
            var manager = new ContainerManager(factory);
            // Opened here, before any request, so GetResponse can find the book by its name.
            await manager.GetContainerByPath(book);
            return new HttpResponseProvider(manager, null, null, null, Fake<ILogger>.Create());
        }

        /// <summary>
        /// Traced on the ten-byte file: "bytes=7-" runs to the last byte 9, and "bytes=-3" is a
        /// suffix range giving the last three bytes 7-9. "bytes=8-20" must give 416 although its
        /// start is inside the file, and "bytes=6-2" gives 416 because its end comes before its
        /// start.
        /// </summary>
        [Theory]
        [InlineData(null, 200, "0123456789", null)]
        [InlineData("bytes=2-5", 206, "2345", "bytes 2-5/10")]
        [InlineData("bytes=7-", 206, "789", "bytes 7-9/10")]
        [InlineData("bytes=-3", 206, "789", "bytes 7-9/10")]
        [InlineData("bytes=8-20", 416, null, null)]
        [InlineData("bytes=6-2", 416, null, null)]
        public async Task Book_file_is_served_whole_or_by_range(string range, int status, string body, string contentRange)
        {
            var request = new CrossRequest { Uri = "/5820-97e7/index.html" };
            if (range != null)
            {
                request.AddHeader("Range", range);
            }

            var response = (await Provider()).GetResponse(request);

            Assert.Equal(status, response.StatusCode);
            // Error answers carry no Data, which reads here as a null body.
            Assert.Equal(body, response.Data == null ? null : new StreamReader(response.Data).ReadToEnd());
            if (body != null)
            {
                Assert.Equal("text/html", response.MimeType);
                // The length of the part sent, e.g. "4" for bytes=2-5, not the file's 10.
                Assert.Equal(body.Length.ToString(), response.Headers["Content-Length"]);
            }
            // A whole-file answer must carry no Content-Range header at all.
            Assert.Equal(contentRange, response.Headers.TryGetValue("Content-Range", out var value) ? value : null);
        }

        [Fact]
        public async Task Missing_book_file_is_not_found()
        {
            // The book exists but this entry does not.
            var response = (await Provider()).GetResponse(new CrossRequest { Uri = "/5820-97e7/missing.css" });
            Assert.Equal(404, response.StatusCode);
        }
    }

    /// <summary>An online book's start page, as Html5Content gives it to the reader.</summary>
    public class OnlineBookContentTests
    {
        [Fact]
        public async Task Partner_address_with_only_a_token_keeps_it_on_the_start_page()
        {
            var book = new OpenBookInfo { Path = "https://partner.test/book/?token=abc", OnlinePath = "https://partner.test/book/?token=abc" };
            var pages = await new Html5Content(null, null, book, ContentTypeByPath.Web).TryGetPages();
            // The query of the online address is carried over onto the start page's document
            // reference.
            Assert.Equal("index.html?token=abc", pages.Single().DocRef);
        }
    }
}
