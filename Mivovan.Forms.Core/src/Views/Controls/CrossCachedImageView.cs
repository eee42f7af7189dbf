/*
 * An Image that keeps a reference to the CrossCachedImage wrapping it, supplied through the
 * constructor.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class CrossCachedImageView : Image
    {
        public CrossCachedImage Container { get; set; }

        public CrossCachedImageView(CrossCachedImage container)
        {
            Container = container;
        }
    }
}
