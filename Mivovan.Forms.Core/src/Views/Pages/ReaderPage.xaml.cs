/*
 * Runs the reader screen. The constructor finds the slider view inside the content layout, and the
 * binding context supplies the view model. Init subscribes this page to interactive-visibility
 * messages, gives the view model a callback that opens developer tools on the slider, and starts
 * the book. Clear undoes the subscription and the callback, then clears the slider frame.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Mivovan.Core.Services.Helper;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.PageViewModel;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Pages
{
	public partial class ReaderPage : BaseContentPage, IEventBusSubscriber
	{
		private static bool _isSmallDisplay = DisplayMetric.IsSmallDisplay;

		private ReaderPageViewModel _viewModel;

		private ReaderPageSliderView _slider;
		private Button _button;
		
		
		
		public ReaderPage()
		{
			InitializeComponent();
			// If the content is not a layout, or its first child is not a slider, _slider stays
			// null and the later ?. calls do nothing.
			_slider = ((readerContentView.Content as Layout<View>)?.Children[0] as ReaderPageSliderView);
		}

		private void Button_Clicked(object sender, EventArgs e)
		{
			ShowDevToolsAction();
		}
		
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			_viewModel = BindingContext as ReaderPageViewModel;
		}

		public override async Task Init()
		{
			await base.Init();

			AppContainer.Container.Resolve<IEventBusManager>().Subscribe<InteractiveVisibilityMessage>(this);
			// _viewModel is used without a null check, so the binding context must already be a
			// ReaderPageViewModel before Init runs.
			_viewModel.ShowDevToolsAction = ShowDevToolsAction;
			_viewModel.InitBook();
		}
		
		public override async Task Clear()
		{
			await base.Clear();
			AppContainer.Container.Resolve<IEventBusManager>().Unsubscribe<InteractiveVisibilityMessage>(this);
			// Dropping the callback means the view model can no longer reach this page's slider
			// after teardown.
			_viewModel.ShowDevToolsAction = null;
			_slider?.ClearFrame();
		}

		private void ShowDevToolsAction()
		{
			_slider?.ShowDevTools();
		}

		public void MessageReceived(object message)
		{
		}
	}
}
