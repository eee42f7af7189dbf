/*
 * Carries a document reference, a page number and a text fragment for one page.
 */
using Newtonsoft.Json;

namespace Mivovan.Core.Models.Book
{
    public class PagesModel
    {
        public string DocRef { get; set; }
        public int PageNumber { get; set; }
        public string Fragment { get; set; }
    }
}
