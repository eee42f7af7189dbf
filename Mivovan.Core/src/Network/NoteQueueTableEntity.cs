/*
 * Three table row types, each keyed by an auto-increment Id. The note and bookmark rows hold a
 * JSON payload, an action kind, a book udid and a user id. The payment rows hold a receipt, a
 * product id and a user id.
 */
using Mivovan.Core.Services.DataBase.@interface;
using SQLite;

namespace Mivovan.Core.Network
{
    public class NoteQueueTableEntity : IEntity
    {
        public string ContentJSON { get; set; }
        /// <summary>
        /// The column takes its name from the property name as spelled, so renaming the property
        /// changes the table schema.
        /// </summary>
        public NoteActionType ActyonType { get; set; }
        public string BookUdid { get; set; }
        public string UserId { get; set; }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
    }
    public class BookmarkQueueTableEntity :IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string ContentJSON { get; set; }
        public BookmarkActionType ActionType { get; set; }
        public string BookUdid { get; set; }
        public string UserId { get; set; }
    }
    public class PaymentQueueEntity:IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Receipt { get; set; }
        public string ProductId { get; set; }
        public string UserId { get; set; }
    }
}
