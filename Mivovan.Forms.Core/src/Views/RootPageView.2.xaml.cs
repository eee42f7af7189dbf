/*
 * Manages the root page's transient UI: a notification dismissed on tap, a cart notification that
 * fades in and hides itself after a delay, back-button routing, reset of two modal views,
 * left-panel gestures and profile navigation. The cart notification is coordinated through the
 * shared _cartCancelationTokenSource: each show or hide request cancels the current source and
 * replaces it, so a pending auto-hide from an earlier show stops at its cancellation checks.
 * Visual changes to the cart notification are handed to the main thread through _threadService.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Forms.Core.Views.Pages;
using Mivovan.ViewModels;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.PageViewModel;
using Autofac;
using Xamarin.Forms;
using ILogger = Mivovan.Core.Models.Interfaces.ILogger;
using INavigationService = Mivovan.ViewModels.Services.ViewModelNavigation.INavigationService;

namespace Mivovan.Forms.Core.Views
{
    public partial class RootPageView : ContentPage, IEventBusSubscriber
    {
        #region Notification

        private void HideNotification()
        {
            NotificationControl.IsVisible = false;
        }

        private void Notification_OnTapped(object sender, System.EventArgs e)
        {
            HideNotification();
        }

        #endregion

        #region CartNotification

        private void ReceiveShowCartNotification()
        {
            // Cancelling first ends any earlier show's pending delay, so its auto-hide cannot
            // close the notification being shown now.
            _cartCancelationTokenSource.Cancel();
            _cartCancelationTokenSource = new CancellationTokenSource();
            Task.Run(async () => await ShowCartNotification(_cartCancelationTokenSource));
        }

        private async System.Threading.Tasks.Task ShowCartNotification(CancellationTokenSource cts)
        {
            try
            {
                // The fade-in is scheduled on the main thread and its FadeTo is awaited inside
                // that callback, not by this method.
                _threadService.InvokeOnMainThread(async () =>
                {
                    CartNotificationControl.IsVisible = true;
                    CartNotificationControl.IsEnabled = true;
                    await CartNotificationControl.FadeTo(1, 100);
                });

                if (cts.IsCancellationRequested)
                {
                    return;
                }

                // If the source is cancelled during the wait, Task.Delay throws, the catch below
                // logs it, and the method ends without hiding.
                await Task.Delay(CART_NOTIFICATION_DISPLAY_TIME, cts.Token);

                // Covers a cancellation that arrives after the delay finishes but before the hide
                // would start.
                if (cts.IsCancellationRequested)
                {
                    return;
                }
                HideCartNotification();
            }
            catch (Exception e)
            {
                _logger.Debug(e);
            }
        }

        /// <summary>
        /// Replaces the source like a new show does, so no pending auto-hide runs later, then hides
        /// at once.
        /// </summary>
        private void ReceiveHideCartNotification()
        {
            _cartCancelationTokenSource.Cancel();
            _cartCancelationTokenSource = new CancellationTokenSource();
            HideCartNotification();
        }

        private void CartNotification_OnTapped(object sender, System.EventArgs e)
        {
            // Tapping the notification body sends ShowCartMessage. Tapping the cross hides the
            // notification without replacing the token source.
            _eventBus.Send(new ShowCartMessage());
        }

        private void CartNotification_OnCrossTapped(object sender, System.EventArgs e)
        {
            HideCartNotification();
        }

        private void HideCartNotification()
        {
            // The local function is async void, so its exceptions are caught and logged here.
            async void act()
            {
                try
                {
                    // Disabling before the 100 ms fade stops taps during the animation. IsVisible
                    // turns false only after the fade ends.
                    CartNotificationControl.IsEnabled = false;
                    await CartNotificationControl.FadeTo(0, 100);
                    CartNotificationControl.IsVisible = false;
                }
                catch (Exception e)
                {
                    _logger.Debug(e);
                }
            }
            _threadService.InvokeOnMainThread(act);
        }

        #endregion
        
        /// <summary>
        /// Checks run in order: an open modal is closed first, then the navigation stack goes back,
        /// and only when neither applies is CloseAppMessage sent.
        /// </summary>
        private void BackButtonPressed()
        {
            if (ModalView.IsVisible)
            {
                _eventBus.Send(new CloseModalWindowMessage());
                return;
            }
            var navigationService = DIContainer.AppContainer.Container.Resolve<INavigationService>();
            if (navigationService.CanGoBack)
            {
                navigationService.GoBack();
                return;
            }
            _eventBus.Send(new CloseAppMessage());
        }

        /// <summary>
        /// Both modal views get the same reset: hidden by opacity, title cleared, close button
        /// hidden. Their content view and view model are cleared, then replaced by an empty
        /// ContentView.
        /// </summary>
        private void HideAndCleanModalView()
        {
            ModalView.Opacity = 0;
            ModalView.Title = string.Empty;
            if (ModalView.CloseButton != null)
            {
                ModalView.CloseButton.IsVisible = false;
            }

            if (ModalView.ItemContent != null)
            {
                (ModalView.ItemContent as IViewLifecicle)?.Clear();
                (ModalView.ItemContent.BindingContext as BaseViewModel)?.Clear();
                ModalView.ItemContent = new ContentView();
            }

            MobileModalView.Opacity = 0;
            MobileModalView.Title = string.Empty;
            if (MobileModalView.CloseButton != null)
            {
                MobileModalView.CloseButton.IsVisible = false;
            }

            if (MobileModalView.ItemContent != null)
            {
                (MobileModalView.ItemContent as IViewLifecicle)?.Clear();
                (MobileModalView.ItemContent.BindingContext as BaseViewModel)?.Clear();
                MobileModalView.ItemContent = new ContentView();
            }
        }

        private void NonNavigationBlockTapped(object sender, System.EventArgs e)
        {
            Task task = LeftPanel.SwipeIsOpen();
            UpdatePanelState(task);
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    // Resetting on start keeps a distance from the previous gesture from counting.
                    _deltaX = 0;
                    break;
                case GestureStatus.Running:
                    _deltaX = e.TotalX;
                    break;
                case GestureStatus.Completed:
                    // Only a leftward pan longer than 40 units on a small display acts. A TotalX
                    // of -50 passes; -30 or +50 does nothing.
                    if (_deltaX < 0 && Math.Abs(_deltaX) > 40 && _isSmallDisplay)
                    {
                        var task = LeftPanel.SwipeIsOpen();
                        UpdatePanelState(task);
                    }
                    break;
            }
        }

        private void HideLeftPanel_OnTapped(object sender, System.EventArgs e)
        {
            Task task = LeftPanel.SwipeIsOpen();
            UpdatePanelState(task);
        }

        private void Profile_OnTapped(object sender, EventArgs e)
        {
            // Authorized users go to the profile page; everyone else goes to the auth page.
            if (RootViewModel.IsAuthorized)
            {
                _navigationService.Navigate<ProfilePageViewModel>();
                return;
            }

            _navigationService.Navigate<AuthPageViewModel>();
        }
    }
}
