using System.IO;
using System.Threading.Tasks;

namespace Mivovan.Core.Services.Container.Interfaces
{
    /// <summary>
    /// Interface for container manager.
    /// </summary>
    public interface IContainerManager
    {
        /// <summary>
        /// If container already opened, return it, else try to open.
        /// </summary>
        Task<IContainer> GetContainerByPath(string url);
        /// <summary>
        /// If container already opened, return it, else try to open.
        /// </summary>
        Task<IContainer> GetContainerByTempId(string tempId);

        /// <summary>
        /// Get file Id for Content
        /// </summary>
        Task<string> GetContainerTempIdByPath(string url);

        /// <summary>
        /// Synchronous, unlike the Task-returning lookups above; it returns a Stream directly.
        /// </summary>
        Stream GetStreamFromContainer(string id, string path);

        string GetUdid();
        /// <summary>
        /// Takes a path, while the lookups also accept a temp id.
        /// </summary>
        void CloseContainer(string path);
    }
}
