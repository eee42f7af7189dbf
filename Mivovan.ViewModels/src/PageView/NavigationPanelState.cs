namespace Mivovan.ViewModels.PageView
{
    /// <summary>
    /// Default is the first member and therefore the value of an unset field.
    /// </summary>
    public enum NavigationPanelState
    {
        /// <summary>
        /// По умолчанию - свернута по RetureNavigationPanelState
        /// </summary>
        Default,
        /// <summary>
        /// Как по умолчанию и Минимизировать при Margin Content\Navigator > 200
        /// </summary>
        Open,
        Hide
    }
}
