/*
 * Declares three sort orders as an enum: ABC, Unit and Price.
 */
namespace Mivovan.Core.Models
{
    public enum Sort
    {
        ABC,
        Unit,
        Price
    }
}
