/*
 * Tests the AdHoc container format. WriteContainer writes Entries to a new file through
 * FileDataProvider, optionally with a key, and the tests reopen that file to compare entry bytes,
 * per-entry attributes and bundle attributes. One test scans the raw file to see whether entry
 * names appear in plain text. Another checks that an entry stream opened for writing refuses
 * reads. The web test serves the written file from a local HttpListener and reads it back through
 * WebDataProvider, which has to fetch parts of it by Range requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mivovan.Core.Services.Container.Constants;
using Mivovan.DataProvider.AdHoc;
using Xunit;

namespace Mivovan.Tests.DataProvider
{
    public class DataProviderTests
    {
        /// <summary>
        /// The names include Cyrillic, a space and a folder separator, so non-ASCII paths are
        /// exercised.
        /// </summary>
        internal static readonly Dictionary<string, byte[]> Entries = new Dictionary<string, byte[]>
        {
            { "index.html", Encoding.UTF8.GetBytes("<html><body>Азбука</body></html>") },
            { "учебник/глава 1.html", Encoding.UTF8.GetBytes("<p>Глава первая</p>") },
            // Larger than a 16 KiB web block and written in 4 KiB pieces, so chains get several blocks.
            { "img/cover.png", Enumerable.Range(0, 100000).Select(i => (byte)(i * 7 % 251)).ToArray() },
        };

        /// <summary>
        /// Sixteen bytes, the values 1 to 16.
        /// </summary>
        private static readonly byte[] PathKey = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();

        internal static string WriteContainer(byte[] key)
        {
            // A GUID name keeps separate test runs from colliding on one file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".azbuka");
            // The cast reaches members of the concrete DataProvider. The file is reopened by
            // callers only after this using block has disposed the provider.
            using (var dp = (Mivovan.DataProvider.AdHoc.DataProvider)new FileDataProvider().Init(path, ContainerOpenMode.CreateNew,
                ContainerAccessMode.ReadWrite, ContainerShareMode.None, key, false))
            {
                foreach (var pair in Entries)
                {
                    // The first entry goes through the async form of the synchronized wrapper.
                    var entry = pair.Key == "index.html"
                        ? dp.AppendEntryAsync(pair.Key, CancellationToken.None, null).Result
                        : dp.AppendEntry(pair.Key);
                    // Writes in 4096-byte pieces, with the remainder last: 100000 = 24 × 4096 +
                    // 1696, so cover.png ends with a 1696-byte write.
                    using (var stream = dp.CreateDataEntryStream(entry, ContainerAccessMode.Write))
                        for (int i = 0; i < pair.Value.Length; i += 4096)
                            stream.Write(pair.Value, i, Math.Min(4096, pair.Value.Length - i));
                    // The attribute is the four bytes BitConverter gives for the entry's length;
                    // the read test compares it byte for byte.
                    dp.SetEntryAttributes(entry, BitConverter.GetBytes(pair.Value.Length));
                }
                dp.SetBundleAttrubute(ContainerAttribute.Public, Encoding.UTF8.GetBytes("{\"main_file\":\"index.html\"}"));
                // Private is left unset, so reading it back must give null.
                dp.SetBundleAttrubute(ContainerAttribute.System, new byte[] { 1, 2, 3 });
            }
            return path;
        }

        /// <summary>
        /// Takes over the stream and disposes it once it is copied.
        /// </summary>
        internal static byte[] ReadAll(Stream stream)
        {
            using (stream)
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WrittenContainerReadsBackAfterReopen(bool withPathKey)
        {
            var key = withPathKey ? PathKey : null;
            var path = WriteContainer(key);

            using (var dp = (Mivovan.DataProvider.AdHoc.DataProvider)new FileDataProvider().Init(path, ContainerOpenMode.Open,
                ContainerAccessMode.Read, ContainerShareMode.Read, key, false))
            {
                var entries = dp.GetEntryList();
                // Both sides are sorted, so the order GetEntryList returns does not matter.
                Assert.Equal(Entries.Keys.OrderBy(k => k), entries.Select(e => e.Path).OrderBy(k => k));
                foreach (var entry in entries)
                {
                    Assert.Equal(Entries[entry.Path], ReadAll(dp.CreateDataEntryStream(entry, ContainerAccessMode.Read)));
                    Assert.Equal(BitConverter.GetBytes(Entries[entry.Path].Length), dp.GetEntryAttributes(entry));
                }
                Assert.Equal("{\"main_file\":\"index.html\"}", Encoding.UTF8.GetString(dp.GetBundleAttribute(ContainerAttribute.Public)));
                Assert.Equal(new byte[] { 1, 2, 3 }, dp.GetBundleAttribute(ContainerAttribute.System));
                Assert.Null(dp.GetBundleAttribute(ContainerAttribute.Private));
            }

            // With a key the entry names are stored encrypted, without one as plain text.
            var name = Encoding.UTF8.GetBytes("учебник/глава 1.html");
            var file = File.ReadAllBytes(path);
            // Tries every offset for the UTF-8 bytes of one entry name; a match is expected only
            // when no key was used.
            Assert.Equal(!withPathKey, Enumerable.Range(0, file.Length - name.Length).Any(i => file.Skip(i).Take(name.Length).SequenceEqual(name)));
            File.Delete(path);
        }

        [Fact]
        public void EntryStreamOpenedForWritingRefusesReads()
        {
            var path = WriteContainer(null);
            // Opened read-write with no sharing, over a container written without a key.
            using (var dp = (Mivovan.DataProvider.AdHoc.DataProvider)new FileDataProvider().Init(path, ContainerOpenMode.Open,
                ContainerAccessMode.ReadWrite, ContainerShareMode.None, null, false))
            {
                // Declared outside the using block so it can still be checked after disposal.
                Stream stream;
                using (stream = dp.CreateDataEntryStream(dp.GetEntryList()[0], ContainerAccessMode.Write))
                {
                    var error = Assert.Throws<InvalidOperationException>(() => stream.Read(new byte[1], 0, 1));
                    Assert.Equal("Данный поток не поддерживает чтение.", error.Message);
                }
                // The entry's own stream closes with the one the provider handed out.
                Assert.False(stream.CanWrite);
            }
            File.Delete(path);
        }

        [Fact]
        public void WebDataProviderReadsEntriesServedByRange()
        {
            var path = WriteContainer(null);
            var bytes = File.ReadAllBytes(path);
            File.Delete(path);
            // Port 0 lets the system pick a free port, which is read and then released for
            // HttpListener to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            using (var http = new HttpListener())
            {
                http.Prefixes.Add($"http://127.0.0.1:{port}/");
                http.Start();
                var ranges = new List<long>();
                // Not awaited; Serve returns once GetContext throws after the listener stops.
                Task.Run(() => Serve(http, bytes, ranges));

                var cachePrefix = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                // A fresh cache prefix per run, marked temporary.
                using (var dp = new WebDataProvider(new Uri($"http://127.0.0.1:{port}/book.azbuka"), null, cachePrefix, temporaryCache: true))
                {
                    var entries = dp.GetEntryList();
                    Assert.Equal(Entries.Count, entries.Length);
                    foreach (var entry in entries)
                        Assert.Equal(Entries[entry.Path], ReadAll(dp.CreateDataEntryStream(entry, ContainerAccessMode.Read)));
                }
                // Serve records every Range start; a start above zero shows the provider fetched a
                // later part of the file, not only its beginning.
                lock (ranges)
                    Assert.Contains(ranges, start => start > 0);
            }
        }

        /// <summary>
        /// Serves the container as one file: the whole of it, or from the first byte of a Range.
        /// </summary>
        private static void Serve(HttpListener http, byte[] bytes, List<long> ranges)
        {
            while (http.IsListening)
            {
                HttpListenerContext context;
                try { context = http.GetContext(); }
                catch (Exception) { return; }

                var response = context.Response;
                // Without a Range header, the whole file is sent with the default status.
                long start = 0, end = bytes.Length - 1;
                var range = context.Request.Headers["Range"];
                if (range != null)
                {
                    // Reads "bytes=a-b" or the open-ended "bytes=a-". For example, "bytes=16384-"
                    // gives start 16384 and end at the last byte.
                    var parts = range.Substring("bytes=".Length).Split('-');
                    start = long.Parse(parts[0]);
                    if (parts[1].Length > 0)
                        end = long.Parse(parts[1]);
                    lock (ranges)
                        ranges.Add(start);
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", $"bytes {start}-{end}/{bytes.Length}");
                }
                // The length of the slice sent, end and start both inclusive.
                response.ContentLength64 = end - start + 1;
                // The client drops a response mid-body when it seeks elsewhere.
                try { response.OutputStream.Write(bytes, (int)start, (int)(end - start + 1)); response.Close(); }
                catch (Exception) { }
            }
        }
    }
}
