/*
 * A page whose layout comes entirely from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Mivovan.Forms.Core.Views.Controls;

namespace Mivovan.Forms.Core.Views.Pages {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class BookInfoPage : BaseContentPage {
        public BookInfoPage() {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
