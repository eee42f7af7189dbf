/*
 * Writes a container to disk with DataProviderTests.WriteContainer and opens it through
 * ContainerFactory, which has a FileDataProvider and a file manager that works on local files. The
 * test reads one entry, compares its bytes with the same entry in DataProviderTests.Entries, then
 * closes the container and deletes the file. The test passes only if opening this kind of
 * container needs no factory dependency beyond those two.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Mivovan.Core.Services.Container;
using Mivovan.Core.Services.KeySource.Interfaces;
using Mivovan.DataProvider.AdHoc;
using Xunit;

namespace Mivovan.Tests.DataProvider
{
    public class AzbukaContainerTests
    {
        [Fact]
        public async Task ContainerFactoryOpensAzbukaBookThroughDataProvider()
        {
            var path = DataProviderTests.WriteContainer(null);
            // Every other constructor argument is null, so any code path that touches one fails
            // this test.
            var factory = new ContainerFactory(new LocalFileManager(), null, null, null, null, new FileDataProvider(), null, null, null);

            var container = await factory.GetContainer(path);
            // Entries keys have no leading slash, while the container is asked for "/…". The test
            // therefore checks that the slash-prefixed path, with its space and Cyrillic name,
            // resolves to the stored entry.
            Assert.Equal(DataProviderTests.Entries["учебник/глава 1.html"],
                DataProviderTests.ReadAll(await container.GetFileStream("/учебник/глава 1.html")));
            // The container is closed before the file is deleted, so its open handle is released
            // before File.Delete runs.
            await container.Close();
            File.Delete(path);
        }

        /// <summary>
        /// The two calls ContainerFactory makes on the app's file manager, on local files.
        /// </summary>
        private class LocalFileManager : IFileManager
        {
            /// <summary>
            /// Returns an open FileStream; the caller owns and disposes it.
            /// </summary>
            public Task<Stream> OpenRead(string path) => Task.FromResult((Stream)File.OpenRead(path));
            public Task<bool> FolderExists(string folderPath) => Task.FromResult(Directory.Exists(folderPath));
            /// <summary>
            /// The remaining members throw NotSupportedException, so any use beyond the two
            /// expected calls fails loudly.
            /// </summary>
            public Task<Stream> OpenWrite(string path) => throw new NotSupportedException();
            public Task<bool> Exists(string path) => throw new NotSupportedException();
            public Task EnsureFolderExists(string folderPath) => throw new NotSupportedException();
            public Task<IEnumerable<string>> GetFilesIn(string folderPath) => throw new NotSupportedException();
            public Task<IEnumerable<string>> GetFoldersIn(string folderPath) => throw new NotSupportedException();
            public Task RenameFile(string oldFile, string newFile) => throw new NotSupportedException();
            public Task DeleteFile(string filePath) => throw new NotSupportedException();
            public Task DeleteFolder(string folderPath, bool recursive) => throw new NotSupportedException();
            public Task<bool> TryMove(string from, string to, bool overwrite) => throw new NotSupportedException();
            public Task<bool> TryCopy(string from, string to, bool overwrite) => throw new NotSupportedException();
            public Task<long> GetAvailableSpaceSize() => throw new NotSupportedException();
            public Task<int> GetFileLengthIfExist(string filePath) => throw new NotSupportedException();
            public string OpenDialog() => throw new NotSupportedException();
        }
    }
}
