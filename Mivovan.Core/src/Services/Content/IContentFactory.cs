/*
 * Book formats numbered from 1, and a factory that builds an IContent from an OpenBookInfo.
 */
using Mivovan.Core.Services.Helper;
using System.Threading.Tasks;

namespace Mivovan.Core.Services.Content
{
    public enum ContentType
    {
        /// <summary>
        /// Numbering starts at 1, so default(ContentType), which is 0, matches no member.
        /// </summary>
        Azbuka = 1,
        Epub = 2,
        Html5 = 3
    }
    
    public interface IContentFactory
    {
        Task<IContent> GetContentByPath(OpenBookInfo book);
    }
}
