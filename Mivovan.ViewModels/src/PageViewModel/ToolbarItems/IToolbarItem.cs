/*
 * Toolbar item contract carrying a settable placement: left, center, right, or right-and-expand.
 */
using Xamarin.Forms;

namespace Mivovan.ViewModels.PageViewModel.ToolbarItems
{
    public interface IToolbarItem
    {
        ToolbarItemPosition Position { get; set; }
    }

    public enum ToolbarItemPosition
    {
        Left,
        Center,
        Right,
        RightAndExpand
    }
}
