namespace Mivovan.ViewModels.PageView
{
    /// <summary>
    /// Describes how a page panel may be shown and which state it returns to.
    /// </summary>
    public interface IPanelBehavior
    {
        bool CanShowOver { get; }
        bool IsSwitchable { get; }

        /// <summary>
        /// Отображать панель на тач/хотовер
        /// </summary>
        NavigationPanelState OpenViewState { get; }

        /// <summary>
        /// Возвращать панель д.б. в состояние ТОЛЬКО ПРИ ИНИЦИАЛИЗАЦИИ
        /// </summary>
        NavigationPanelState RetureNavigationPanelState { get; }
    }
}
