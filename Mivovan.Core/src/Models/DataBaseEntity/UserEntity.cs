/*
 * An SQLite row of a user's profile. Every field is text except the auto-incremented Id and the
 * IsUserActive flag, and the account identifier in UserId is a separate column from the local key
 * Id.
 */
using Mivovan.Core.Services.DataBase.@interface;
using SQLite;

namespace Mivovan.Core.Models.DataBaseEntity
{
    public class UserEntity : IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string UserId { get; set; }
        public string Login { get; set; }
        public string Avatar { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Phone { get; set; }
        public string Country { get; set; }
        public string CityName { get; set; }
        public string BirthDay { get; set; }
        public string Gender { get; set; }
        public string Role { get; set; }
        public bool IsUserActive { get; set; }
    }
}
