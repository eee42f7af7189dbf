/*
 * Contract that lets callers ask a grid view implementation to reload its data.
 */
namespace Mivovan.Forms.Core.Views.Controls
{
    public interface IGridViewProvider
    {
        void ReloadData();
    }
}
