/*
 * Names the two navigation icon states: a back icon or a menu.
 */
namespace Mivovan.ViewModels
{
    public enum NavigationIconState
    {
        BackIcon,
        Menu
    }
}
