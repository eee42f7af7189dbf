/*
 * Code-behind for an XAML page that caches its binding context as an activation view model and
 * runs that model's activate command when the email entry is completed.
 */
using Mivovan.Forms.Core.Views.Controls;
using Xamarin.Forms.Xaml;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.Forms.Core.DIContainer;
using System;

namespace Mivovan.Forms.Core.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivationPage : BaseContentPage
    {
        ActivationPageViewModel _viewModel;

        public ActivationPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other binding context type leaves this null, so the completion handler below
            // does nothing.
            _viewModel = BindingContext as ActivationPageViewModel;
        }

        private void EmailCrossEntry_OnCompleted(object sender, EventArgs e)
        {
            _viewModel?.ActivateCommand.Execute(null);

        }
    }
}
