/*
 * Code-behind for a grid whose layout comes from compiled XAML, loaded by InitializeComponent in
 * the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.Controls.CatalogsControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatalogsListViewWindows : Grid
    {
        public CatalogsListViewWindows()
        {
            InitializeComponent();
        }
    }
}
