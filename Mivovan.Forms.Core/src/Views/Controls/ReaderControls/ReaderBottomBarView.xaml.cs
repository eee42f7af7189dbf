/*
 * Reader bottom bar; InitializeComponent builds its layout from the XAML.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls.ReaderControls
{
    public partial class ReaderBottomBarView : StackLayout
    {
        public ReaderBottomBarView()
        {
            InitializeComponent();
        }
    }
}
