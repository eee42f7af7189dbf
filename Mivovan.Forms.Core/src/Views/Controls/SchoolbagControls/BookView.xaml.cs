/*
 * A book tile in a Xamarin.Forms list: it resolves app settings and the event bus from the Autofac
 * container, picks its orientation and sizes from the display size and the list-mode setting, and
 * binds its child views to a BookItemViewModel. Later ChangeListModeMessage events re-apply the
 * orientation. When a view model arrives as binding context, its values are written to the
 * children directly. Taps and checkbox changes run the matching view model commands.
 */
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Helper;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.PageViewModel;
using System;
using Autofac;
using Mivovan.Forms.Core.DIContainer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.Controls.SchoolbagControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookView : StackLayout, IEventBusSubscriber
    {
        private readonly IEventBusManager _eventBus;

        private readonly IAppSettings _appSettings;

        public BookView()
        {
            InitializeComponent();
            _appSettings = AppContainer.Container.Resolve<IAppSettings>();

            _eventBus = AppContainer.Container.Resolve<IEventBusManager>();
            _eventBus.Unsubscribe<ChangeListModeMessage>(this);
            _eventBus.Subscribe<ChangeListModeMessage>(this);

            // Vertical is the default. On small displays the vertical-list setting turns the tile
            // horizontal and gives the label a 20 left margin; otherwise the label gets a 10 top
            // margin.
            layout.Orientation = StackOrientation.Vertical;

            if (DisplayMetric.IsSmallDisplay)
            {
                if (_appSettings.Settings.IsListViewVertical)
                {
                    layout.Orientation = StackOrientation.Horizontal;
                    label.Margin = new Thickness(20, 0, 0, 0);
                }
                else label.Margin = new Thickness(0, 10, 0, 0);
            }
            else
            {
                // On larger displays the setting is not consulted here, so the tile stays
                // vertical, with a fixed 156x220 cover and 150-wide text labels.
                cover.WidthRequest = 156;
                cover.HeightRequest = 220;

                book_id.WidthRequest = 150;
                num.WidthRequest = 150;
                name.WidthRequest = 150;
            }

            // The number block shows only when the IsExtEfu debug setting is on.
            numBlock.IsVisible = _appSettings.Settings.DebugSettings.IsExtEfu;

            // These bindings are resolved against whatever BindingContext the tile or the child is
            // given.
            slug.SetBinding(IsVisibleProperty, nameof(BookItemViewModel.SlugIsVisible));
            actionContentView.SetBinding(IsVisibleProperty, nameof(BookItemViewModel.LoadIsVisible));
            downloadInfo.SetBinding(IsVisibleProperty, nameof(BookItemViewModel.LoadIsVisible));
            book_id.SetBinding(Label.TextProperty, nameof(BookItemViewModel.Udid));
            num.SetBinding(Label.TextProperty, nameof(BookItemViewModel.Nomenklatura));
            name.SetBinding(Label.TextProperty, nameof(BookItemViewModel.Title));
            actionIcon.SetBinding(ActionIcon.ProgressProperty, nameof(BookItemViewModel.Progress));
            size.SetBinding(Label.TextProperty, nameof(BookItemViewModel.Size));
            percent.SetBinding(Label.TextProperty, nameof(BookItemViewModel.ProgressInPercent));
            actionIcon.SetBinding(ActionIcon.StateProperty, nameof(BookItemViewModel.State));
            actionContentView.SetBinding(OpacityProperty, nameof(BookItemViewModel.ActionOpacity));
        }

        /// <summary>
        /// Stays null until a BookItemViewModel context arrives. The checkbox handler relies on it.
        /// </summary>
        private BookItemViewModel _bookViewModel;

        /// <summary>
        /// If the context is not a BookItemViewModel or the command is null, the tap does nothing.
        /// </summary>
        public void BookTapped(object sender, EventArgs e)
        {
            (BindingContext as BookItemViewModel)?.BookClickCommand?.Execute(null);
        }

        public void DownloadTapped(object sender, EventArgs e)
        {
            (BindingContext as BookItemViewModel)?.DownloadBookCommand?.Execute(null);
        }

        public void OpenBookTapped(object sender, EventArgs e)
        {
            (BindingContext as BookItemViewModel)?.OpenBookCommand?.Execute(null);
        }

        /// <summary>
        /// Null messages and other message types are ignored.
        /// </summary>
        public void MessageReceived(object message)
        {
            if (message == null)
                return;

            if (message is ChangeListModeMessage)
            {
                // Re-reads the setting and applies the same orientation and margins as the
                // small-display branch, without checking the display size. Any exception is
                // discarded.
                try
                {
                    if (_appSettings.Settings.IsListViewVertical)
                    {
                        layout.Orientation = StackOrientation.Horizontal;
                        label.Margin = new Thickness(20, 0, 0, 0);
                    }
                    else
                    {
                        layout.Orientation = StackOrientation.Vertical;
                        label.Margin = new Thickness(0, 10, 0, 0);
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            // Any other context leaves the shown values and _bookViewModel unchanged.
            if (!(BindingContext is BookItemViewModel bookViewModel))
            {
                return;
            }

            _bookViewModel = bookViewModel;

            coverImage.SetValue(CrossCachedImage.SourceProperty, bookViewModel.CoverUrl);
            slug.SetValue(IsVisibleProperty, bookViewModel.SlugIsVisible);
            actionContentView.SetValue(IsVisibleProperty, bookViewModel.LoadIsVisible);
            downloadInfo.SetValue(IsVisibleProperty, bookViewModel.LoadIsVisible);
            // Adds display prefixes; for example, Udid 42 shows as "ID: 42" and Nomenklatura 7 as
            // "#7".
            book_id.SetValue(Label.TextProperty, $"ID: {bookViewModel.Udid}");
            num.SetValue(Label.TextProperty, $"#{bookViewModel.Nomenklatura}");
            name.SetValue(Label.TextProperty, bookViewModel.Title);
            label.SetValue(Label.FormattedTextProperty, bookViewModel.FormattedText);

            // Gives these children the view model as their own context, so their size, progress,
            // state and opacity bindings follow it.
            size.BindingContext = BindingContext;
            percent.BindingContext = BindingContext;
            actionIcon.BindingContext = BindingContext;
            actionContentView.BindingContext = BindingContext;
        }

        private void OnBookCheckedChanged(object sender, bool e)
        {
            // Ignores changes raised before a view model is set. The checked value is not passed
            // on; the command gets null.
            if (_bookViewModel == null)
            {
                return;
            }

            _bookViewModel.BookSelectedCommand.Execute(null);
        }
    }
}
