namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// Page titles shared between a page and the menu item that opens it.
    /// </summary>
    public static class PageNameConstant
    {
        // Same wording as the root menu item that opens the activation page.
        public const string ActivationPage = "Активировать код";
    }
}
