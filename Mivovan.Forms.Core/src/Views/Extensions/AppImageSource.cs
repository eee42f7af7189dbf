/*
 * XAML markup extension that resolves its Source file name through ImageHelper, so markup can name
 * images without platform-specific folders.
 */
using System;
using Mivovan.Forms.Core.Views.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.Extensions
{
    public class AppImageSource : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return ImageHelper.GetImageSource(Source);
        }
    }
}
