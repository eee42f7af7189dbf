/*
 * Two list modes that DemoItemsViewModel pushes to each book item view model.
 */
namespace Mivovan.ViewModels
{
    public enum Mode
    {
        Normal,
        Selecting
    }
}
