/*
 * Database rows for bookmarks, tied to a book by BookUdid and to a user by UserId. NoteLocal
 * inherits every bookmark column and adds a comment, its visibility flag and a creation time.
 */
using System;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.DataBase.@interface;
using SQLite;

namespace Mivovan.Core.Models
{
    public class BookmarkLocal : IBookmark, IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Identifier assigned by the server, kept separate from the local auto-increment Id.
        /// </summary>
        public string ServerId { get; set; }

        public int PageNumber { get; set; }

        public string CFI { get; set; }

        public string ChapterHref { get; set; }

        public string PackageaHref { get; set; }

        public string BookUdid { get; set; }

        /// <summary>
        /// Пользователь, создавший закладку
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// sqlite-net column length of 200; NoteLocal's Comment uses the same limit.
        /// </summary>
        [MaxLength(200)]
        public string Text { get; set; }
    }


    public class NoteLocal : BookmarkLocal
    {
        [MaxLength(200)]
        public string Comment { get; set; }
        public bool CommentVisible { get; set; }
        public DateTime CreatedAt { get; set; }
    }

}
