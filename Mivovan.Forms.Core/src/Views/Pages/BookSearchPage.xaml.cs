/*
 * Sets up the book search page: it resolves the app settings and event bus from the Autofac
 * container, registers the page for list-mode change messages, then picks the list container's
 * margins, content and visibility from the platform, screen size and saved list orientation.
 */
using System;
using Xamarin.Forms;
using Autofac;
using Mivovan.Forms.Core.DIContainer;
using Xamarin.Forms.Xaml;
using Mivovan.Forms.Core.Views.Controls;
using SQLite;
using Mivovan.Forms.Core.Views.Controls.SchoolbagControls;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Helper;

namespace Mivovan.Forms.Core.Views.Pages
{
	public partial class BookSearchPage : BaseContentPage, IEventBusSubscriber
	{

		#region Ctor
		private readonly IEventBusManager _eventBus;
		private readonly IAppSettings _appSettings;

		public BookSearchPage()
		{
			// This must run first so that BookListContainer and Panel exist before the UI setup
			// below uses them.
			InitializeComponent();

			#region DI

			_appSettings = AppContainer.Container.Resolve<IAppSettings>();
			_eventBus = AppContainer.Container.Resolve<IEventBusManager>();

            #endregion

            #region Listeners

			_eventBus.Unsubscribe<ChangeListModeMessage>(this);
			_eventBus.Subscribe<ChangeListModeMessage>(this);
			

            #endregion

            #region UI Setup
			
			// Side margins are 40 on WPF and 30 elsewhere; on a small display the block below
			// replaces them with 20 left and 10 right on any platform.
			BookListContainer.Margin = Device.RuntimePlatform == Device.WPF ? new Thickness(40, 0, 40, 0) : new Thickness(30, 0, 30, 0);
			if (DisplayMetric.IsSmallDisplay)
			{
			    Panel.Margin = new Thickness(20, 0, 10, 0);
			    BookListContainer.Margin = new Thickness(20, 0, 10, 0);
			}
            // WPF gets the Windows list view and all other platforms get the default one.
            if (Device.RuntimePlatform == Device.WPF)
			{
				BookListContainer.Content = new DemoListViewWindows();
			}
			else
			{
				BookListContainer.Content = new DemoListView();
            }
			
			// The container is shown only when the saved setting says the list is not vertical.
			BookListContainer.IsVisible = !_appSettings.Settings.IsListViewVertical;

            #endregion
        }

		public void MessageReceived(object message)
		{
			
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion
	}
}
