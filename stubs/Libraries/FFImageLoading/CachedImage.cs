// Stands in for FFImageLoading.Forms.CachedImage (package FFImageLoading.Forms, not served by the
// registry): an Image that shows its LoadingPlaceholder until the bytes of Source have been fetched.
using System.IO;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        /// <summary>
        /// Hides Image.SourceProperty: the image itself shows the placeholder while this source loads.
        /// </summary>
        public static new readonly BindableProperty SourceProperty = BindableProperty.Create(
            nameof(Source), typeof(ImageSource), typeof(CachedImage), null, propertyChanged: OnSourceChanged);

        public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(
            nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public new ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        private static async void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var image = (CachedImage)bindable;
            var source = newValue as ImageSource;

            // Files and resources show at once; only sources fetched as a stream (e.g. a URL) wait.
            if (!(source is IStreamImageSource streamSource))
            {
                image.SetValue(Image.SourceProperty, source);
                return;
            }

            image.SetValue(Image.SourceProperty, image.LoadingPlaceholder);
            byte[] bytes;
            try
            {
                using (var stream = await streamSource.GetStreamAsync())
                using (var memory = new MemoryStream())
                {
                    await stream.CopyToAsync(memory);
                    bytes = memory.ToArray();
                }
            }
            catch (System.Exception)
            {
                // A failed load keeps the placeholder, as FFImageLoading does without an error image.
                return;
            }

            // A newer source set while this one loaded wins.
            if (image.Source == source)
            {
                image.SetValue(Image.SourceProperty, ImageSource.FromStream(() => new MemoryStream(bytes)));
            }
        }
    }
}
