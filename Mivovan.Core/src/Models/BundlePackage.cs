/*
 * Empty model type with no members.
 */
namespace Mivovan.Core.Models
{
    public class BundlePackage
    {
    }
}
