using System.Threading.Tasks;

namespace Mivovan.Core.Services.Container.Interfaces
{
    /// <summary>
    /// Interface for container factory.
    /// </summary>
    public interface IContainerFactory
    {
        /// <summary>
        /// Return Container, initialize it.
        /// </summary>
        /// <param name="path">Path to container.</param>
        /// <returns>Valid container.</returns>
        Task<IContainer> GetContainer(string path);
    }
}
