/*
 * Page contract exposing IPanelBehavior settings for its navigation panel and top bar.
 */
using Mivovan.ViewModels.ControlViewModel;

namespace Mivovan.ViewModels.PageView
{
    public interface IContentPage
    {
        IPanelBehavior NavigationPanelPanelBehavior { get; }
        IPanelBehavior TopBarPanelPanelBehavior { get; }
    }
}
