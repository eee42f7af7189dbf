/*
 * Minimal book item contract: only a settable integer Id is required.
 */
namespace Mivovan.ViewModels.PageViewModel
{
    public interface IBookItem
    {
        int Id { get; set; }
    }
}
