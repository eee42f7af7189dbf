/*
 * Code-behind for a grid list that sets its cell width by display size and, on Android and iOS
 * only, a fixed cell height.
 */
using Mivovan.Core.Services.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatalogsListView
    {
        public CatalogsListView()
        {
            this.InitializeComponent();
            // Small displays get narrower cells; the height is the same for both widths.
            this.gridView.ItemWidth = DisplayMetric.IsSmallDisplay ? 135 : 156; // фиксируем размер ячейки

            if (Device.OS == TargetPlatform.Android || Device.OS == TargetPlatform.iOS)
            {
                this.gridView.ItemHeight = 240d; // фиксируем размер ячейки
            }
        }
    }
}
