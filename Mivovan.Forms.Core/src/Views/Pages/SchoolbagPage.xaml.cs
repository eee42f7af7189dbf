/*
 * Sets up the schoolbag page's book list: settings resolved from the container decide whether the
 * search block shows, the platform and screen size set the margins, and the platform picks which
 * list control fills the container. The constructor then registers the page for list-mode change
 * messages on the event bus.
 */
using System;
using Autofac;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Helper;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.Forms.Core.Views.Controls.SchoolbagControls;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Pages
{
	public partial class SchoolbagPage : BaseContentPage, IEventBusSubscriber
	{
		#region Fields

		private readonly IEventBusManager _eventBus;
		private readonly IAppSettings _appSettings;

		#endregion

		#region Constructor

		public SchoolbagPage()
		{
			InitializeComponent();

			_appSettings = AppContainer.Container.Resolve<IAppSettings>();

			searchBlock.IsVisible = _appSettings.Settings.DebugSettings.IsExtEfu;

			// Desktop targets (WPF, GTK) get 40-unit side margins and others 30; the small-display
			// branch below overrides this with 20 and 10.
			BookListContainer.Margin = Device.RuntimePlatform == Device.WPF || Device.RuntimePlatform == Device.GTK
								   ? new Thickness(40, 0, 40, 0)
								   : new Thickness(30, 0, 30, 0);

			if (DisplayMetric.IsSmallDisplay)
			{
				Panel.Margin = new Thickness(20, 0, 10, 0);
				BookListContainer.Margin = new Thickness(20, 0, 10, 0);

				if (_appSettings.Settings.DebugSettings.IsExtEfu)
				{
					Panel.HeightRequest = 80;
					searchBlock.Margin = new Thickness(0, 0, 0, 0);
					searchBlock.HeightRequest = 30;
					searchBlock.VerticalOptions = LayoutOptions.Start;
					// The title and download state move down 35 so they sit below the 30-high
					// search block anchored at the top.
					titleStateLabel.Margin = new Thickness(0, 35, 0, 0);
					downloadingStateBlock.Margin = new Thickness(0, 35, 0, 0);
				}
			}


			if (Device.RuntimePlatform == Device.WPF || Device.RuntimePlatform == Device.GTK)
			{

				var booklist = new SchoolBagListViewWindows();
				BookListContainer.Content = booklist;
			}
			else
			{


				BookListContainer.Content = new SchoolBagListView();
			}

			_eventBus = AppContainer.Container.Resolve<IEventBusManager>();
			// Removing this page's registration before subscribing keeps it from being subscribed
			// twice.
			_eventBus.Unsubscribe<ChangeListModeMessage>(this);
			_eventBus.Subscribe<ChangeListModeMessage>(this);
		}


		#endregion

		#region Event handlers

		public void MessageReceived(object message)
		{
		}

		#endregion
	}
}
