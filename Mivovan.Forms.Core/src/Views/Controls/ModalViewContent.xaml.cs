using System;
using Autofac;
using Mivovan.Forms.Core.Services;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.Forms.Core.Views.Converters;
using Mivovan.Forms.Core.Views.Extensions;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Mivovan.Forms.Core.Resources.StyleResources;
using static Mivovan.Forms.Core.Services.UIHelper;

namespace Mivovan.Forms.Core.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalViewContent : Grid, IEventBusSubscriber
    {
        /// <summary>
        /// The header view control.
        /// </summary>
        private Grid _headerView;

        /// <summary>
        /// The title label control.
        /// </summary>
        private Label _titleLabel;

        /// <summary>
        /// The close button control.
        /// </summary>
        private FlatButton _closeButton;

        /// <summary>
        /// Backing field for IsMobileView; MessageReceived reads the property, so orientation
        /// messages change padding only while this is true.
        /// </summary>
        private bool _isMobileView;
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Mivovan.Forms.Core.Views.Controls.ModalViewContent"/> class.
        /// </summary>
        public ModalViewContent()
        {
            InitializeComponent();
            // Subscribes before the named controls are copied, so an orientation message arriving
            // here acts on the XAML-created body view; the matching unsubscribe is in the
            // finalizer.
            AppContainer.Container.Resolve<IEventBusManager>().Subscribe<OrientationChangedMessage>(this as IEventBusSubscriber);
            _headerView = headerView;
            _titleLabel = titleLabel;
            _closeButton = closeButton;
            headerView.IsVisible = true;
        }

        ~ModalViewContent()
        {
            // Runs only when the garbage collector finalizes this instance, so the subscription
            // stays registered until then.
            AppContainer.Container.Resolve<IEventBusManager>().Unsubscribe<OrientationChangedMessage>(this as IEventBusSubscriber);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is mobile view.
        /// </summary>
        /// <value><c>true</c> if this instance is mobile view; otherwise, <c>false</c>.is the view used on mobile device</value>
        public bool IsMobileView
        {
            get => _isMobileView;
            set
            {
                _isMobileView = value;
                // Setting false changes no padding; the last offset applied stays in place.
                if(value)
                {
                    ScreenOrientation screenOrientation = ScreenOrientation.Portrait;
                    // Rotation of 90 or 270 degrees is treated as landscape; 0, 180 and unknown
                    // rotations count as portrait.
                    DisplayRotation displayRotation = DeviceDisplay.MainDisplayInfo.Rotation;
                    if(displayRotation == DisplayRotation.Rotation90 || displayRotation == DisplayRotation.Rotation270)
                        screenOrientation = ScreenOrientation.Album;

                    SetOffset(screenOrientation);
                }
            }
        }

        /// <summary>
        /// Gets or sets the search text box visibility.
        /// </summary>
        /// <value>The visibility of the search text box</value>
        public bool IsBookSearchVisible { get; set; }

        /// <summary>
        /// Gets or sets the close view visibility.
        /// </summary>
        /// <value>The visibility of the close button.</value>
        public bool IsCloseViewVisible { get; set; }

        /// <summary>
        /// Gets the title label.
        /// </summary>
        /// <value>The title label.</value>
        public Label TitleLabel => _titleLabel;

        /// <summary>
        /// Gets the header view.
        /// </summary>
        /// <value>The header view.</value>
        public Grid HeaderView => _headerView;

        /// <summary>
        /// Gets the body view.
        /// </summary>
        /// <value>The body view.</value>
        public ContentView BodyView => bodyView;

        /// <summary>
        /// Gets the close button.
        /// </summary>
        /// <value>The close button.</value>
        public FlatButton CloseButton => _closeButton;

        private void SetOffset(ScreenOrientation orientation)
        {
            // When UIHelper.IsTopOffset is false this does nothing in either orientation.
            if (UIHelper.IsTopOffset)
            {
                if (orientation == ScreenOrientation.Portrait)
                {
                    // Portrait adds 20 units of top padding to the whole grid, pushing the 56-unit
                    // header row down, and clears any body margin.
                    Padding = new Thickness(0, 20, 0, 0);
                    bodyView.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    // Landscape removes all padding but leaves the body margin as it is.
                    Padding = new Thickness(0);
                }
            }
        }

        public void MessageReceived(object message)
        {
            if (message is OrientationChangedMessage orientationChanged)
            {
                // Orientation here is inferred from layout: more than one page shown side by side
                // means landscape, so 2 gives landscape and 1 or 0 gives portrait.
                var pagesPerMode = orientationChanged.PaperPerPage;
                var screenOrientation = ScreenOrientation.Portrait;
                if (pagesPerMode > 1)
                    screenOrientation = ScreenOrientation.Album;

                if (IsMobileView)
                {
                    SetOffset(screenOrientation);
                }
            }
        }
    }
}
