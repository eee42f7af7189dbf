/*
 * Async file system wrapper over paths. It provides read and write streams, checks for files and
 * folders, creates and lists folders, and renames, deletes, moves and copies. It also reports free
 * space and file length. TryMove and TryCopy take an overwrite flag and return a bool.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Mivovan.Core.Services.KeySource.Interfaces
{
    public interface IFileManager
    {
        Task<Stream> OpenRead(string path);
        Task<Stream> OpenWrite(string path);
        Task<bool> Exists(string path);
        Task<bool> FolderExists(string folderPath);
        Task EnsureFolderExists(string folderPath);
        Task<IEnumerable<string>> GetFilesIn(string folderPath);
        Task<IEnumerable<string>> GetFoldersIn(string folderPath);
        Task RenameFile(string oldFile, string newFile);
        Task DeleteFile(string filePath);
        /// <summary>
        /// recursive chooses whether the folder's contents are deleted with it.
        /// </summary>
        Task DeleteFolder(string folderPath, bool recursive);
        Task<bool> TryMove(string from, string to, bool overwrite);
        Task<bool> TryCopy(string from, string to, bool overwrite);
        Task<long> GetAvailableSpaceSize();
        /// <summary>
        /// The length is an int, so it is limited to int.MaxValue, which is 2,147,483,647 bytes,
        /// while free space is a long.
        /// </summary>
        Task<int> GetFileLengthIfExist(string filePath);
        /// <summary>
        /// OpenDialog is the only synchronous member and returns a string.
        /// </summary>
        string OpenDialog();
    }
}
