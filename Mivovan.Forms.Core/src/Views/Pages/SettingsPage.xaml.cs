using Mivovan.ViewModels.PageViewModel;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Pages
{
    public partial class SettingsPage : BaseContentPage
    {
        /// <summary>
        /// BindingContext comes from AppContainer in XAML, not set here.
        /// </summary>
        public SettingsPage()
        {
            InitializeComponent();

            // The view model keeps the chosen list mode by its name (ListModeText), so the picker
            // lists the names and is bound only once they are in.
            foreach (var listMode in ((SettingsPageViewModel)BindingContext).ListModeList)
            {
                ListModePicker.Items.Add(listMode.Name);
            }
            ListModePicker.SetBinding(Picker.SelectedItemProperty, nameof(SettingsPageViewModel.ListModeText), BindingMode.TwoWay);
        }
    }
}
