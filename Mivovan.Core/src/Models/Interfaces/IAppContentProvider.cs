/*
 * Exposes one read-write Schema string for app content.
 */
namespace Mivovan.Core.Models.Interfaces
{
    public interface IAppContentProvider
    {
        string Schema { get; set; }
    }
}
