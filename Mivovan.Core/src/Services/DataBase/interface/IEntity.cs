/*
 * The integer Id that the SQLite entity classes implement as an auto-incremented primary key.
 */
namespace Mivovan.Core.Services.DataBase.@interface
{
    public interface IEntity
    {
        int Id { get; set; }
    }
}
