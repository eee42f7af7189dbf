/*
 * Identifies one entry in an IDataProvider container by its path.
 */
namespace Mivovan.Core.Services.Container.Interfaces
{
    public interface IEntryInformation
    {
        string Path { get; }
    }
}
