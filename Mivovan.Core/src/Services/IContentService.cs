/*
 * Exposes only a read-only IsStarted flag.
 */
namespace Mivovan.Core.Services
{
    public interface IContentService
    {
        bool IsStarted { get; }
    }
}
