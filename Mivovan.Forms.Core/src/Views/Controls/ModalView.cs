/*
 * Shows a title, a close button and content supplied by the caller inside a scroll container that
 * reacts to taps, and places that content either as an anchored popup (context menu or dropdown)
 * or as a modal panel. The constructor resolves the event bus and thread service from AppContainer
 * and builds the view tree once; on WPF and GTK, SetModalPosition builds it again. Taps on the
 * outer container and presses of the close button both call Close, which sends
 * CloseModalWindowMessage on the event bus. The three Show methods clear _isModalState so those
 * taps send the message, while SetModalPosition sets it, after which Close sends nothing.
 */
using System;
using Autofac;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Helper;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.ViewModels;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.PageViewModel;
using Xamarin.Forms;
using Layout = Xamarin.Forms.Layout;

namespace Mivovan.Forms.Core.Views.Controls
{
	public class ModalView : ContentView
	{
		readonly IEventBusManager _eventManager;
		readonly IThreadService _threadService;

		private Layout _modalParent;
		private ModalViewContent _modalContent;
		/// <summary>
		/// True after SetModalPosition and false after any Show method; while true, Close returns
		/// without sending anything.
		/// </summary>
		private bool _isModalState;
		private TapGestureRecognizer tapClose;

		public ModalView()
		{
			BackgroundColor = Color.Transparent;

			// Services come from the static container, so AppContainer.Container must already be
			// built before any ModalView is constructed.
			_eventManager = AppContainer.Container.Resolve<IEventBusManager>();
			_threadService = AppContainer.Container.Resolve<IThreadService>();
			// The tree is built here, so ModalContent, ModalParent and CloseButton are non-null
			// from construction on.
			ModalOpen();
		}

		private void ModalOpen()
		{
			_modalContent = new ModalViewContent();

			_modalParent = new TapableScrollView
			{
				Content = _modalContent
			};
			ModalParent.Style = Mivovan.Forms.Core.Resources.StyleResources.ModalStyleResources.ModalParentViewStyle;
			// Tapping anywhere on the outer scroll container calls Close, in the same way as the
			// close button.
			tapClose = new TapGestureRecognizer
			{
				Command = new Command(Close),
			};
			ModalParent.GestureRecognizers.Add(tapClose);
			ModalContent.CloseButton.Command = new Command(Close);
			Content = ModalParent;
		}

		/// <summary>
		/// Returns whichever parent was built last; on WPF and GTK this changes after each
		/// SetModalPosition.
		/// </summary>
		public Layout ModalParent
		{
			get => _modalParent;
		}
		public ModalViewContent ModalContent
		{
			get => _modalContent;
		}

		public ModalType ModalType { get; set; }

		public static BindableProperty TitleProperty = BindableProperty.Create(
			propertyName: nameof(Title),
			returnType: typeof(string),
			declaringType: typeof(ModalView),
			defaultValue: default(string),
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: TitlePropertyChanged);

		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}
		/// <summary>
		/// Pushes each new title straight into the label, so it shows even before the content is
		/// laid out.
		/// </summary>
		static void TitlePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			var context = (string)newvalue;
			((ModalView)bindable).ModalContent.TitleLabel.Text = context;
		}

		/// <summary>
		/// This property has no change handler: a new value reaches BodyView only when
		/// CheckForScroll (through ShowDropDownPosition) or SetModalPosition copies it there.
		/// </summary>
		public static BindableProperty ItemContentProperty = BindableProperty.Create(
			propertyName: nameof(ItemContent),
			returnType: typeof(View),
			declaringType: typeof(ModalView),
			defaultValue: default(View),
			defaultBindingMode: BindingMode.TwoWay);

		public View ItemContent
		{
			get => (View)GetValue(ItemContentProperty);
			set => SetValue(ItemContentProperty, value);
		}

		public FlatButton CloseButton => ModalContent?.CloseButton;

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// The work runs on the main thread: it reapplies Title, hides the close view and book
			// search, and only on small displays marks the content as mobile for
			// InteractivePageViewModel contexts.
			_threadService.InvokeOnMainThread(() =>
			{
				ModalContent.TitleLabel.Text = Title;

				ModalContent.IsCloseViewVisible = false;
				ModalContent.IsBookSearchVisible = false;

				if (!DisplayMetric.IsSmallDisplay)
					return;

				// The |= only ever sets the flag, so a later non-interactive context leaves it
				// true.
				ModalContent.IsMobileView |= BindingContext is InteractivePageViewModel;
			});
		}

		/// <summary>
		/// Context-menu layout: the header is hidden, the body spans rows 0 to 2, and the parent
		/// padding places the content's top-left corner at position, or at the host rectangle's
		/// corner when there is no room.
		/// </summary>
		public void ShowContextMenuPosition(Rectangle hostRect, Size parentSize, Point position)
		{
			_isModalState = false;
			ModalContent.HeaderView.IsVisible = false;
			Grid.SetRow(ModalContent.BodyView, 0);
			Grid.SetRowSpan(ModalContent.BodyView, 3);
			var hasSpaceOnRight = position.X < parentSize.Width - hostRect.Right;
			var hasSpaceOnBottom = position.Y < parentSize.Height - hostRect.Bottom;
			// The fallback reduces to hostRect.X. Example: width 800, hostRect X 600 and Right
			// 700, position.X 150; since 150 < 100 is false, the left margin is 600.
			var marLeft = hasSpaceOnRight ? position.X : parentSize.Width - (parentSize.Width - hostRect.X);
			var marTop = hasSpaceOnBottom ? position.Y : parentSize.Height - (parentSize.Height - hostRect.Y);
			ModalContent.HorizontalOptions = LayoutOptions.Start;
			ModalContent.VerticalOptions = LayoutOptions.Start;
			ModalContent.BackgroundColor = Color.FromHex("#6a6a6a");

			ModalParent.Padding = new Thickness(marLeft, marTop, 0, 0);
		}

		/// <summary>
		/// Places the body in rows 0 to 1 and pads the parent so the content starts at rectF's left
		/// and top edges; the close button stays hidden.
		/// </summary>
		public void ShowRealDropDown(Rectangle rectF, bool showTitle = true)
		{
			if (showTitle)
			{
				ModalContent.HeaderView.IsVisible = true;
			}
			else
			{ 
				ModalContent.HeaderView.IsVisible = false;
			}
			_isModalState = false;
			ModalContent.CloseButton.IsVisible = false;
			Grid.SetRow(ModalContent.BodyView, 0);
			Grid.SetRowSpan(ModalContent.BodyView, 2);

			ModalContent.HorizontalOptions = LayoutOptions.Start;
			ModalContent.VerticalOptions = LayoutOptions.Start;
			ModalParent.Padding = new Thickness(rectF.Left, rectF.Y, 0, 0);
			Margin = new Thickness(0, 0, 0, 0);
		}

		public void ShowDropDownPosition(Rectangle rectF, Size parentSize, 
			bool isHorizontalAlign = false, 
			bool isVerticalAlign = false)
		{
			// Copies ItemContent and Title into the content before the layout is changed.
			CheckForScroll(ModalType);
			
			ModalContent.HeaderView.IsVisible = true;
			Grid.SetRow(ModalContent.BodyView, 2);
			Grid.SetRowSpan(ModalContent.BodyView, 1);
			_isModalState = false;
			ModalContent.CloseButton.IsVisible = false;
			// True when the gap to the left of rectF is smaller than the gap to its right.
			// Example: width 1000, X 100, Right 300; 100 < 700, so the content aligns Start, is
			// padded 100 from the left and the close button is shown.
			var hasSpaceOnRight = rectF.X < parentSize.Width - rectF.Right;
			var hasSpaceOnBottom = rectF.Y < parentSize.Height - rectF.Bottom;
			ModalParent.BackgroundColor = new Color(0, 0, 0, 0.2); 
			ModalContent.HorizontalOptions = hasSpaceOnRight ? LayoutOptions.Start : LayoutOptions.End;
			ModalContent.VerticalOptions = hasSpaceOnBottom ? LayoutOptions.Start : LayoutOptions.End;

			// Horizontal alignment overrides the side choice: the content is centred with the
			// close button shown and a top padding of 1, and it gets a bottom margin of
			// rectF.Height unless isVerticalAlign is set.
			if (isHorizontalAlign)
			{
				if (isVerticalAlign)
				{
					Margin = new Thickness(0, 0, 0, 0);
				}
				else
				{
					Margin = new Thickness(0, 0, 0, rectF.Height);
				}

				ModalContent.CloseButton.IsVisible = true;
				ModalContent.HorizontalOptions = LayoutOptions.Center;
				ModalParent.Padding = new Thickness(0, 1, 0, 0);

				return;
			}

			if (hasSpaceOnRight)
			{
				ModalParent.Padding = new Thickness(rectF.Left, 1, 0, 0);
				ModalContent.CloseButton.IsVisible = true;
			}
			else
			{
				ModalParent.Padding = new Thickness(0, 1, 0, 0);
			}

			if (hasSpaceOnBottom)
			{
				Margin = new Thickness(0, 0, 0, 0);
			}
			else
			{
				// Without room below, the content aligns End and this margin keeps it rectF.Height
				// above the bottom edge.
				Margin = new Thickness(0, 0, 0, rectF.Height);
			}
		}

		/// <summary>
		/// Lays out a full modal panel whose alignment follows the given view; setting
		/// _isModalState stops taps from closing it.
		/// </summary>
		public void SetModalPosition(View view)
		{
			_isModalState = true;

			// On WPF and GTK the content tree is rebuilt; these new instances get the same tap
			// recognizer, close command and parent style as in ModalOpen.
			if (Device.RuntimePlatform == Device.WPF || Device.RuntimePlatform == Device.GTK)
			{
				_modalContent = new ModalViewContent();

				_modalParent = new TapableScrollView
				{
					Content = _modalContent
				};
				ModalParent.Style = Mivovan.Forms.Core.Resources.StyleResources.ModalStyleResources.ModalParentViewStyle;
				tapClose = new TapGestureRecognizer
				{
					Command = new Command(Close),
				};
				ModalParent.GestureRecognizers.Add(tapClose);
				ModalContent.CloseButton.Command = new Command(Close);

				Content = ModalParent;
			}

			// Title and body are set first, and the header and row layout follow 100 ms later on
			// the main thread.
			_threadService.InvokeOnMainThread(async () =>
			{
				ModalContent.TitleLabel.Text = Title;
				ModalContent.BodyView.Content = ItemContent;
				await System.Threading.Tasks.Task.Delay(100);
				ModalContent.HeaderView.IsVisible = true;
				Grid.SetRow(ModalContent.BodyView, 2);
				Grid.SetRowSpan(ModalContent.BodyView, 1);
				ModalContent.CloseButton.IsVisible = true;
				ModalParent.BackgroundColor = new Color(0, 0, 0, 0.2);
				ModalContent.HorizontalOptions = view.HorizontalOptions;

				// The view's vertical alignment picks one of three layouts; the indexing assumes
				// ModalContent has at least three row definitions.
				if (view.VerticalOptions.Alignment == LayoutAlignment.Fill)
				{
					ModalContent.VerticalOptions = LayoutOptions.Fill;
					ModalParent.Padding = new Thickness(0, 0, 0, 0);
					ModalContent.RowDefinitions[0].Height = 56;
					ModalContent.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
				}
				else if (view.VerticalOptions.Alignment == LayoutAlignment.Center)
				{
					ModalContent.VerticalOptions = LayoutOptions.Center;
					ModalParent.Padding = new Thickness(0, 20, 0, 20);
					ModalContent.IsClippedToBounds = true;
					ModalContent.RowDefinitions[0].Height = GridLength.Auto;
					ModalContent.RowDefinitions[1].Height = GridLength.Auto;
					ModalContent.RowDefinitions[2].Height = GridLength.Auto;
				}
				else
				{
					ModalContent.VerticalOptions = LayoutOptions.Start;
					// Start or End alignment: the top padding is 77 except on small displays,
					// where it is zero.
					ModalParent.Padding = DisplayMetric.IsSmallDisplay ? new Thickness(0, 0, 0, 0) : new Thickness(0, 77, 0, 0);
					ModalContent.RowDefinitions[0].Height = 56;
					ModalContent.RowDefinitions[2].Height = GridLength.Auto;

				}
				Margin = new Thickness(0, 0, 0, 0);
			});
		}

		private void CheckForScroll(ModalType modalType)
		{
			ModalContent.BodyView.Content = ItemContent;
			ModalContent.TitleLabel.Text = Title;
		}

		/// <summary>
		/// Does nothing while the parent is hidden or the modal panel layout is active.
		/// </summary>
		private void Close()
		{
			if (!ModalParent.IsVisible || _isModalState)
				return;

			_eventManager.Send(new CloseModalWindowMessage());
		}
	}

	/// <summary>
	/// ScrollView subtype with no added behaviour, used by ModalView as its outer container that
	/// takes taps.
	/// </summary>
	public class TapableScrollView : ScrollView
	{
		public TapableScrollView()
		{

		}
	}
}
