/*
 * Code-behind for a XAML-compiled page whose constructor only loads its markup through
 * InitializeComponent.
 */
using Autofac;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuItemControl : ContentPage
	{
		public MenuItemControl ()
		{
			InitializeComponent ();
        }
	}
}
