/*
 * Loads the error view from its XAML and sets the error text's font size to 24 on small displays
 * and 36 on all others.
 */
using Mivovan.Core.Services.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorViewControl : ContentView
    {
        public ErrorViewControl()
        {
            InitializeComponent();

            errorText.FontSize = DisplayMetric.IsSmallDisplay ? 24 : 36;
        }
    }
}
