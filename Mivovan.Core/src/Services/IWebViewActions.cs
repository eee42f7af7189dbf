/*
 * Page and navigation commands for a web view. When fromWebView is true, it marks page updates
 * that started in the web view.
 */
namespace Mivovan.Core.Services
{
    public interface IWebViewActions
    {
        void UpdatePageInUI(int page, bool fromWebView = false);
        void FinishNavigation();
        void TryNavigateToUrl(string url);
        void GoToPage(int page);
    }
}
