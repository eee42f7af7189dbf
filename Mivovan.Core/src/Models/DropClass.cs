/*
 * Plain id and name pair with no behaviour.
 */
namespace Mivovan.Core.Models
{
    public class DropClass
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
