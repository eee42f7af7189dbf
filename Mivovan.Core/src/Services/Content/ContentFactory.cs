/*
 * Builds the content object for an opened book. It trims a web path down to its folder and asks
 * the container manager for a container. That container is wrapped in Html5Content marked Web or
 * Local, or in NullContent when none is found. The chosen location is also stored globally in
 * BookUtilities, and the content is initialised before it is returned.
 */
using System.Threading.Tasks;
using Mivovan.Core.Services.Container;
using Mivovan.Core.Services.Container.Interfaces;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.KeySource.Interfaces;

namespace Mivovan.Core.Services.Content
{
    public class ContentFactory: IContentFactory
    {
        public ContentFactory(IContainerManager containerManager, IFileManager fileManager)
        {
            _containerManager = containerManager;
            _fileManager = fileManager;
        }

        public async Task<IContent> GetContentByPath(OpenBookInfo book)
        {
            IContent content = new NullContent();

            // The index file name to cut at follows OnlinePath: index.xhtml when it appears there,
            // otherwise index.html.
            var indexPath = book.OnlinePath.Contains("index.xhtml") ? "index.xhtml" : "index.html";

            if (book.Path.Contains("https") && !book.Path.Contains("?path="))
            {
                book.Path = book.Path.Split(new string[] { indexPath }, System.StringSplitOptions.None)[0];
            }

            IContainer container = await _containerManager.GetContainerByPath(book.Path);

            if (container == null || container is NullContainer)
            {
                content = new NullContent();
            }
            else if (container is WebContainer)
            {
                BookUtilities.BookLocation = BookLocation.Web;
                content = new Html5Content(_containerManager, _fileManager, book, ContentTypeByPath.Web);
            }
            else
            {
                BookUtilities.BookLocation = BookLocation.Local;
                content = new Html5Content(_containerManager, _fileManager, book, ContentTypeByPath.Local);
            }

            await content.Init();

            return content;
        }

        private readonly IContainerManager _containerManager;
        private readonly IFileManager _fileManager;
    }
}
