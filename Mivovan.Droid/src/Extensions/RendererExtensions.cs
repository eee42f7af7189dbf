using Xamarin.Forms.Platform.Android;

namespace Mivovan.Droid.Extensions
{
    public static class RendererExtensions
    {
        /// <summary>
        /// The renderer already attached to the view, else a new one made for it (and attached), so
        /// a view shown in native cells gets one renderer only.
        /// </summary>
        public static IVisualElementRenderer GetOrCreateRenderer(this Xamarin.Forms.View view)
        {
            var renderer = Platform.GetRenderer(view);
            if (renderer == null)
            {
                renderer = Platform.CreateRendererWithContext(view, Android.App.Application.Context);
                Platform.SetRenderer(view, renderer);
            }
            return renderer;
        }
    }
}
