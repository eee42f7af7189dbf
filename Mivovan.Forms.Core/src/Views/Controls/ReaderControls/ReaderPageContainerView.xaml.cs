/*
 * Shows one web page container for each web view model of the bound reader view model, side by
 * side in this stack layout. When the binding context changes, the view moves its
 * collection-change subscription to the new view model. Every change to that collection tears down
 * all current children and builds fresh containers. ClearPages and ShowDevTools act on each child
 * WebViewContainer.
 */
using System.Collections.Specialized;
using System.Linq;
using Mivovan.ViewModels.PageViewModel.ReaderPageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.Controls.ReaderControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReaderPageContainerView : StackLayout
    {
        private ReaderPageContainerViewModel _subscribedViewModel;

        public ReaderPageContainerView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Detaches from the previous view model so that its collection no longer rebuilds this
            // view.
            if (_subscribedViewModel != null)
            {
                _subscribedViewModel.WebViewModels.CollectionChanged -= ReaderPageContainerOnCollectionChanged;
                _subscribedViewModel = null;
            }

            if (BindingContext is ReaderPageContainerViewModel viewModel)
            {
                // Removing the handler before adding it stops it from being attached twice when
                // the same view model is bound again.
                viewModel.WebViewModels.CollectionChanged -= ReaderPageContainerOnCollectionChanged;
                viewModel.WebViewModels.CollectionChanged += ReaderPageContainerOnCollectionChanged;
                _subscribedViewModel = viewModel;
            }
        }

        public void ReaderPageContainerOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            var webViewModels = (BindingContext as ReaderPageContainerViewModel).WebViewModels;
            // The view is rebuilt from the whole collection on any kind of change, not just from
            // the items that changed.
            ClearPages();
            foreach (var webViewModel in webViewModels)
            {
                // Each container gets an equal share of the current width: for a Width of 900 and
                // three view models, WidthRequest is 300.
                var webViewContainer = new WebViewContainer()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = Width / webViewModels.Count,
                    BindingContext = webViewModel
                };

                Children.Add(webViewContainer);
            }
        }

        public void ClearPages()
        {
            if (!Children.Any())
            {
                return;
            }

            foreach (var child in Children)
            {
                if (child is WebViewContainer r)
                {

                    // Clears each page's view model and unbinds it before clearing the container
                    // itself. The children leave the layout only after this loop finishes.
                    if (child.BindingContext is WebViewModel rs)
                    {
                        rs.Clear();
                        child.BindingContext = null;
                    }

                    r.Clear();
                }
            }
            Children.Clear();
        }

        public void ShowDevTools()
        {
            foreach (var child in Children)
            {
                if (child is WebViewContainer r)
                {
                    r.ShowDevTools();
                }
            }
        }
    }
}
