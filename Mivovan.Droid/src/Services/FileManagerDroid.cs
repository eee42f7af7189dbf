/*
 * Implements the app's file-access interface with synchronous System.IO calls wrapped in
 * already-completed tasks, so awaiting them never yields to other work. When a file is missing,
 * reads yield an empty stream, false or zero rather than throwing. The move and copy helpers catch
 * every exception, log it through the container-resolved logger and report false. The write
 * helpers delete any existing file first, so new content replaces the old entirely. The read
 * helpers open files with shared read-write access, so another open writer does not block them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.OS;
using Autofac;
using Java.IO;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.KeySource.Interfaces;
using Mivovan.Forms.Core.DIContainer;
using File = System.IO.File;

namespace Mivovan.Droid.Services
{
    public class FileManagerDroid : IFileManager
    {
        /// <summary>
        /// The file stream is disposed before the buffered bytes are returned.
        /// </summary>
        public async Task<byte[]> ReadAllBytes(string path)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (var stream = await OpenRead(path))
                    stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public Task<Stream> OpenRead(string path)
        {
            // ReadAllBytes relies on this: a missing file reads as zero bytes instead of throwing.
            if (File.Exists(path) == false)
                return Task.FromResult(Stream.Null);

            return Task.FromResult((Stream)File.OpenRead(path));
        }

        public Task<Stream> OpenWrite(string path)
        {
            // An existing file is opened at position 0 without truncation, so any bytes beyond
            // what the caller writes keep their old values.
            return Task.FromResult((Stream)(!File.Exists(path) ? File.Create(path) : File.OpenWrite(path)));
        }       

        public Task<bool> Exists(string path)
        {
            return Task.FromResult(File.Exists(path));
        }

        public Task<bool> FolderExists(string folderPath)
        {
            return Task.FromResult(Directory.Exists(folderPath));
        }

        public Task EnsureFolderExists(string folderPath)
        {
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);

            return Task.FromResult(true);
        }

        public Task<IEnumerable<string>> GetFilesIn(string folderPath)
        {
            return Task.FromResult((IEnumerable<string>)Directory.GetFiles(folderPath));
        }

        public Task<IEnumerable<string>> GetFoldersIn(string folderPath)
        {
            return Task.FromResult((IEnumerable<string>)Directory.GetDirectories(folderPath));
        }

        public Task RenameFile(string oldFile, string newFile)
        {
            File.Move(oldFile, newFile);
            return Task.FromResult(true);
        }

        public Task DeleteFile(string filePath)
        {
            File.Delete(filePath);
            return Task.FromResult(true);
        }

        public Task DeleteFolder(string folderPath, bool recursive)
        {
            Directory.Delete(folderPath, recursive);
            return Task.FromResult(true);
        }

        public Task<bool> TryMove(string from, string to, bool overwrite)
        {
            try
            {
                // The call returns false without throwing if the source is absent, or if the
                // destination exists and overwrite is false. With overwrite set, the destination
                // is deleted first, because this File.Move overload throws when the target exists.
                if (!File.Exists(from)) return Task.FromResult(false);
                if (File.Exists(to))
                {
                    if (overwrite) File.Delete(to);
                    else return Task.FromResult(false);
                }

                File.Move(from, to);
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                // Any IO or permission error is logged with the method name and turned into false.
                AppContainer.Container.Resolve<ILogger>().Error(ex, nameof(TryMove));
                return Task.FromResult(false);
            }
        }

        public Task<bool> TryCopy(string from, string to, bool overwrite)
        {
            try
            {
                if (!File.Exists(from)) return Task.FromResult(false);

                // File.Copy handles overwrite itself: with false and an existing destination it
                // throws, and the catch turns that into false.
                File.Copy(from, to, overwrite);
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<ILogger>().Error(ex, nameof(TryCopy));
                return Task.FromResult(false);
            }
        }

        public Task WriteFileCommon(string path, Action<Stream> streamAction)
        {
            // Deleting first means the stream starts on an empty file, so nothing of the previous
            // content remains past what streamAction writes.
            if (File.Exists(path))
                File.Delete(path);

            using (var stream = File.OpenWrite(path))
            {
                // A null action leaves an empty file behind.
                streamAction?.Invoke(stream);
            }

            return Task.FromResult(true);
        }

        public Task<bool> TryReadFileCommon(string path, Func<Stream, bool> streamAction)
        {
            if (!File.Exists(path))
                return Task.FromResult(false);

            // FileShare.ReadWrite lets the read succeed while another handle has the file open for
            // writing.
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The stream is disposed once streamAction returns, so all reading must happen
                // inside the action.
                return Task.FromResult(streamAction.Invoke(stream));
            }
        }

        public async Task WriteFileCommonAsync(string path, Func<Stream, Task> streamAction)
        {
            if (File.Exists(path))
                File.Delete(path);

            using (var fileStream = File.OpenWrite(path))
            {
                // ConfigureAwait(false) lets the continuation that disposes the stream run off the
                // caller's context.
                await streamAction.Invoke(fileStream).ConfigureAwait(false);
            }
        }

        public async Task<bool> TryReadFileCommonAsync(string path, Func<Stream, Task<bool>> streamAction)
        {
            if (!File.Exists(path))
                return false;

            using (var fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return await streamAction.Invoke(fileStream).ConfigureAwait(false);
            }
        }

        public Task<int> GetFileLengthIfExist(string filePath)
        {
            int length = 0;
            if (File.Exists(filePath))
            {
                using (var fileStream = File.OpenRead(filePath))
                {
                    // A missing file reports 0, the same as an empty file.
                    length = (int)fileStream.Length;
                    fileStream.Dispose();
                }
            }

            return Task.FromResult(length);
        }

        public async Task<long> GetAvailableSpaceSize()
        {
            // Reports free bytes on the external storage root when it is mounted, and 0 otherwise.
            if (externalMemoryAvailable())
            {

                var path = new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory.ToString());
                return path.FreeSpace;
            }
            return 0;

        }

        public string OpenDialog() => "";

        public static bool externalMemoryAvailable()
        {
            // Compares against the literal state string Android uses for mounted storage, the
            // value of Environment.MediaMounted.
            return Android.OS.Environment.ExternalStorageState.Equals("mounted");
        }
    }
}
