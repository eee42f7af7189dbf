/*
 * Minimal catalog item contract: requires only a settable integer Id.
 */
using Mivovan.Core.Services.DataBase.@interface;

namespace Mivovan.ViewModels.PageViewModel
{
    public interface ICatalogsItem
    {
        int Id { get; set; }
    }
}
