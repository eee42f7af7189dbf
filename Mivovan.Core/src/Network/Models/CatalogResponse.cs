/*
 * Wraps a catalogs payload together with a message string for one response.
 */
namespace Mivovan.Core.Network.Models
{
    public class CatalogResponse
    {
        public CatalogsResponse Data { get; set; }
        public string Message { get; set; }
    }
}
