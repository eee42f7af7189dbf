namespace Mivovan.ViewModels.PageView
{
    /// <summary>
    /// Fixed panel behaviour a page declares for the navigation panel or the top bar.
    /// </summary>
    public class PanelBehavior : IPanelBehavior
    {
        public PanelBehavior(bool canShowOver, bool isSwitchable, NavigationPanelState openViewState,
            NavigationPanelState retureNavigationPanelState)
        {
            CanShowOver = canShowOver;
            IsSwitchable = isSwitchable;
            OpenViewState = openViewState;
            RetureNavigationPanelState = retureNavigationPanelState;
        }

        public bool CanShowOver { get; }
        public bool IsSwitchable { get; }
        public NavigationPanelState OpenViewState { get; }
        public NavigationPanelState RetureNavigationPanelState { get; }
    }
}
