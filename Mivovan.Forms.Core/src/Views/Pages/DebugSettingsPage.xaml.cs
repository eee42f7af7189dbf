/*
 * Lets the user type a path and open it in the reader page. Each text change copies the entry's
 * text into the bound view model, and either the button click or completing the entry calls the
 * same open routine. That routine resolves the navigation service from the app container and
 * navigates to the reader view model with the path, provided a view model is attached and the path
 * is non-empty.
 */
using System;
using System.Linq;
using Autofac;
using Mivovan.Core.Services.KeySource.Interfaces;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Pages
{
    public partial class DebugSettingsPage : BaseContentPage
    {
        /// <summary>
        /// Stays null until a DebugSettingsPageViewModel is bound, and while null every handler
        /// returns without doing anything.
        /// </summary>
        private DebugSettingsPageViewModel _context;

        private IFileManager _fileManager;

        public DebugSettingsPage()
        {
            InitializeComponent();
            _fileManager = DIContainer.AppContainer.Container.Resolve<IFileManager>();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A binding context of any other type leaves the previously captured view model in
            // place.
            if (BindingContext is DebugSettingsPageViewModel)
                _context = BindingContext as DebugSettingsPageViewModel;
        }

        private void FlatButton_OnClick(object sender, EventArgs e)
        {
            OpenBook();
        }

        private void GoUrlButton_OnClick(object sender, EventArgs e)
        {
        }

        private void Path_OnCompleted(object sender, EventArgs e)
        {
            OpenBook();
        }

        private void OpenBook()
        {
            if (_context == null)
                return;

            // Both null and "" stop navigation here, so the reader is never opened without a path.
            if (string.IsNullOrEmpty(_context.Path))
                return;

            // The one-element array's First() is the path itself, which goes to the reader as its
            // navigation parameter.
            DIContainer.AppContainer.Container.Resolve<INavigationService>()
                .Navigate<ReaderPageViewModel>(new[] {
                    _context.Path ?? ""
                }.First());
        }

        private void Path_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_context == null)
                return;

            // Text is only taken from a CrossEntry sender; any other sender is ignored.
            var entry = sender as Controls.CrossEntry;
            if (entry == null)
                return;

            // Keeping the view model current lets OpenBook read the latest typed path.
            _context.Path = entry.Text;
        }
    }
}
