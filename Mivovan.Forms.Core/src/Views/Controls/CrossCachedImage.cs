/*
 * Wraps an image view chosen at runtime. The constructor asks the Autofac container for an
 * ICrossCachedImage and uses the view it returns as Content, passing itself so that view can refer
 * back. Source and PlaceHolder are stored here, and each change is copied into that Content,
 * whichever of Image or FFImageLoading CachedImage it turns out to be.
 */
using Autofac;

using FFImageLoading.Forms;

using Mivovan.Forms.Core.DIContainer;

using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class CrossCachedImage : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            propertyName: "Source",
            returnType: typeof(string),
            declaringType: typeof(CrossCachedImage),
            defaultValue: string.Empty,
            propertyChanged: SourcePropertyChanged);

        public static readonly BindableProperty PlaceHolderProperty = BindableProperty.Create(
            propertyName: "PlaceHolder",
            returnType: typeof(string),
            declaringType: typeof(CrossCachedImage),
            defaultValue: string.Empty,
            propertyChanged: PlaceHolderPropertyChanged);

        public CrossCachedImage()
        {
            // The callbacks below write only into the current Content, so a later replacement of
            // Content does not receive Source or PlaceHolder values set before it.
            Content = AppContainer.Container.Resolve<ICrossCachedImage>().GetImageView(this);
        }

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public string PlaceHolder
        {
            get => (string)GetValue(PlaceHolderProperty);
            set => SetValue(PlaceHolderProperty, value);
        }

        /// <summary>
        /// Each line is a no-op unless Content has the matching type, so at most the branch for the
        /// actual view type takes effect.
        /// </summary>
        private static void SourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((bindable as CrossCachedImage)?.Content as Image)?.SetValue(Image.SourceProperty, (string)newValue);
            ((bindable as CrossCachedImage)?.Content as CachedImage)?.SetValue(CachedImage.SourceProperty, (string)newValue);
        }

        /// <summary>
        /// Only a CachedImage gets a placeholder, and the value gains a .png suffix: "cover"
        /// becomes "cover.png".
        /// </summary>
        private static void PlaceHolderPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((bindable as CrossCachedImage)?.Content as CachedImage)?.SetValue(CachedImage.LoadingPlaceholderProperty, $"{(string)newValue}.png");
        }
    }
}
