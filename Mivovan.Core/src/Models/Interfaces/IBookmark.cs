/*
 * Bookmark contract on top of IEntity that adds position fields, a page number and owner ids.
 * Redeclaring Id hides IEntity.Id, yet one public Id property satisfies both.
 */
using Mivovan.Core.Services.DataBase.@interface;

namespace Mivovan.Core.Models.Interfaces
{
    public interface IBookmark : IEntity
    {
        string CFI { get; set; }
        string ChapterHref { get; set; }
        string PackageaHref { get; set; }
        int Id { get; set; }
        int PageNumber { get; set; }
        string UserId { get; set; }
        string BookUdid { get; set; }
    }
}
