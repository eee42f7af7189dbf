/*
 * An SQLite row holding a user's access token, with its type and expiry kept as text; Id is the
 * auto-incremented primary key that IEntity requires.
 */
using Mivovan.Core.Services.DataBase.@interface;
using SQLite;

namespace Mivovan.Core.Models.DataBaseEntity
{
    public class AuthEntity : IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string UserId { get; set; }
        public string Token { get; set; }
        public string ExpiresIn { get; set; }
        public string TokenType { get; set; }
    }
}
