/*
 * A plain settable record describing a book to open: its local and online paths, its identifiers
 * and slug, and flags for the toolbar, demo mode and accepting every navigation.
 */
namespace Mivovan.Core.Services.Helper
{
    public class OpenBookInfo
    {
        public string Path { get; set; }

        public string OnlinePath { get; set; }

        public string Title { get; set; }

        public string Udid { get; set; }

        public string Num { get; set; }

        public string ExternalReaderId { get; set; }

        public string CatalogId { get; set; }

        public bool ToolbarDisabled { get; set; }

        public bool IsDemo { get; set; }

        public string Slug { get; set; }

        public bool AcceptAllNavigations { get; set; }
    }

}
