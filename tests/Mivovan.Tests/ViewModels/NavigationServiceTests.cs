/*
 * Each test builds a NavigationService over RecordingViewResolveService and records every type
 * from OnNavigationChanged in _changes. Assertions read the last Shown entry to see what the view
 * layer was last asked to display. The tests cover going back with the original parameter, modals
 * kept out of the history and closed through the event bus, and pages that start a new history.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mivovan.ViewModels.ControlViewModel;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.ViewModels.Services;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Xunit;

namespace Mivovan.Tests.ViewModels
{
    /// <summary>
    /// The rules navigation rests on, through NavigationService with a view layer that only records
    /// what it was asked to show.
    /// </summary>
    public class NavigationServiceTests
    {
        private class RecordingViewResolveService : IViewResolveService
        {
            /// <summary>
            /// Kept in call order, so Shown[^1] is the latest request; Kind is "page", "modal" or
            /// "menu".
            /// </summary>
            public readonly List<(string Kind, Type Page, object Param)> Shown = new List<(string, Type, object)>();

            public void Navigate<T>(object param = null) where T : BasePageViewModel => Shown.Add(("page", typeof(T), param));

            /// <summary>
            /// Auth navigation is not recorded, so it never shows up in Shown.
            /// </summary>
            public void NavigateToAuth<T>() where T : IShowContent { }

            public Task NavigateModal<T>(object param = null) where T : BasePageViewModel
            {
                Shown.Add(("modal", typeof(T), param));
                return Task.CompletedTask;
            }

            /// <summary>
            /// Mobile modals are recorded as "modal", the same as ordinary modals.
            /// </summary>
            public Task NavigateMobileModal<T>(object param = null) where T : BasePageViewModel => NavigateModal<T>(param);

            public Task NavigateContextMenu<T>(object hostRectangle, object position, object param = null)
                where T : BasePageViewModel
            {
                Shown.Add(("menu", typeof(T), param));
                return Task.CompletedTask;
            }
        }

        private class Subscriber : IEventBusSubscriber
        {
            public readonly List<object> Received = new List<object>();
            public void MessageReceived(object message) => Received.Add(message);
        }

        private readonly RecordingViewResolveService _views = new RecordingViewResolveService();
        private readonly NavigationService _navigation;
        private readonly List<Type> _changes = new List<Type>();

        public NavigationServiceTests()
        {
            _navigation = new NavigationService(_views);
            // Subscribed in the constructor, before any navigation in a test, so every change is
            // captured.
            _navigation.OnNavigationChanged += (sender, type) => _changes.Add(type);
        }

        [Fact]
        public void GoingToAPageAndBackShowsThePreviousPageWithItsParameter()
        {
            // The parameter is kept with the history entry: Shown becomes Help("first"), Profile,
            // Help("first"), three entries, and _changes lists the same three types.
            _navigation.Navigate<HelpPageViewModel>("first");
            _navigation.Navigate<ProfilePageViewModel>();

            Assert.True(_navigation.CanGoBack);
            _navigation.GoBack();

            Assert.Equal(("page", typeof(HelpPageViewModel), (object)"first"), _views.Shown[^1]);
            Assert.Equal(new[] { typeof(HelpPageViewModel), typeof(ProfilePageViewModel), typeof(HelpPageViewModel) }, _changes);
            // Help has nothing behind it, so the second GoBack adds nothing and the count stays at
            // 3.
            Assert.False(_navigation.CanGoBack);

            // Nothing left to go back to: nothing is shown.
            _navigation.GoBack();
            Assert.Equal(3, _views.Shown.Count);
        }

        [Fact]
        public void AModalOpensOverThePageOutsideTheHistoryAndClosesThroughTheBus()
        {
            var bus = new EventBusManager(null);
            var closer = new Subscriber();
            bus.Subscribe<CloseModalWindowMessage>(closer);
            // The recorder only notes types and creates no view models, so the test builds this
            // one itself and drives its command.
            var notification = new NotificationPageViewModel(bus, _navigation, null);

            _navigation.Navigate<HelpPageViewModel>();
            _navigation.Navigate<ProfilePageViewModel>();
            _navigation.NavigateModal<NotificationPageViewModel>("text");

            Assert.Equal(("modal", typeof(NotificationPageViewModel), (object)"text"), _views.Shown[^1]);

            // Cancel publishes exactly one CloseModalWindowMessage on the bus.
            notification.CancelCommand.Execute(null);
            Assert.IsType<CloseModalWindowMessage>(Assert.Single(closer.Received));

            // Back after the modal leaves the page under it, not the modal.
            _navigation.GoBack();
            // History is Help then Profile, and the modal was never pushed, so going back shows
            // Help with its null parameter and leaves nothing further.
            Assert.Equal(("page", typeof(HelpPageViewModel), (object)null), _views.Shown[^1]);
            Assert.False(_navigation.CanGoBack);
        }

        [Fact]
        public void APageWithItsOwnNavigationStackStartsANewHistory()
        {
            _navigation.Navigate<HelpPageViewModel>();
            // Schoolbag starts a new history and drops Help, so going back is already impossible.
            _navigation.Navigate<SchoolbagPageViewModel>();

            Assert.False(_navigation.CanGoBack);

            _navigation.Navigate<ProfilePageViewModel>();
            _navigation.GoBack();

            // Back from Profile stops at Schoolbag, the root of the new history.
            Assert.Equal(("page", typeof(SchoolbagPageViewModel), (object)null), _views.Shown[^1]);
            Assert.False(_navigation.CanGoBack);
        }
    }
}
