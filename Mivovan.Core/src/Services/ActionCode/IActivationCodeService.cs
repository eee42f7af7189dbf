/*
 * Single method that submits an activation code; its Task returns no result.
 */
using System.Threading.Tasks;

namespace Mivovan.Core.Services.ActionCode
{
    public interface IActivationCodeService
    {
        Task ActivateCode(string code);
    }
}
