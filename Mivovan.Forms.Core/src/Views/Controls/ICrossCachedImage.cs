/*
 * Contract for producing the View shown inside a given CrossCachedImage container.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public interface ICrossCachedImage
    {
        View GetImageView(CrossCachedImage container);
    }
}
