/*
 * One table-of-contents entry: heading text, a document reference and a paper page number.
 */
namespace Mivovan.Core.Models.Book
{
    public class TableOfContent
    {
        public string Text { get; set; }
        public string DocRef { get; set; }
        public int PaperPageNumber { get; set; }
    }
}
