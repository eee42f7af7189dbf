/*
 * Contract for views with asynchronous Init and Clear steps, both returning a Task to await.
 */
using System.Threading.Tasks;

namespace Mivovan.Forms.Core.Views.Pages
{
    public interface IViewLifecicle
    {
        Task Init();

        Task Clear();
    }
}
