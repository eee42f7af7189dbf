/*
 * Code-behind for a XAML-defined Grid; the constructor loads its markup through
 * InitializeComponent.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls.SchoolbagControls
{
    public partial class DemoListViewWindows : Grid
    {
        public DemoListViewWindows()
        {
            InitializeComponent();
        }
    }
}
